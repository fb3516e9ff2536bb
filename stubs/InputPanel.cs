// Stand-in for Microsoft.WindowsCE.Forms.InputPanel, the Pocket PC soft keyboard, which a
// desktop has not: it only keeps the Enabled flag that the program sets.
namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel
    {
        public bool Enabled { get; set; }
    }
}
