/*
 * Two process-wide hashtables shared through static fields; both are null until assigned.
 */
using System.Collections;
using System.Windows.Forms;

internal class SharedTables
{
	internal static Hashtable First;

	internal static Hashtable Second;
}
