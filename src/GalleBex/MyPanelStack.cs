/*
 * Keeps a stack of StackablePanel screens, each paired with a display number, and shows only the
 * top one. Every operation first disables the input panel when one was given, hides what it covers
 * or removes, then shows the new top and records its number as affichageCourant, except a pop that
 * empties the stack.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Collections;

namespace GalleBex
{
    public class MyPanelStack
    {
        /// <summary>
        /// May be null; then the disabling steps are skipped.
        /// </summary>
        private Microsoft.WindowsCE.Forms.InputPanel ip;
        /// <summary>
        /// lPanel and lPanelNumber are parallel: entry i of one belongs to entry i of the other, so
        /// every change adds or removes in both.
        /// </summary>
        private ArrayList lPanel;
        private ArrayList lPanelNumber;
        private int affichageCourant;

        public MyPanelStack(Microsoft.WindowsCE.Forms.InputPanel given_ip)
        {

            ip = given_ip;
            lPanel = new ArrayList();
            lPanelNumber = new ArrayList();
            affichageCourant = 0;
        }

        // Stack a new panel on the previous one. 
        // The n number corresponds to the identifier which identifies the affichage.
        public void PushAndShow(StackablePanel p, int n)
        {
            if (ip != null)
                ip.Enabled = false;

            // The covered panel is hidden but stays in the stack for PopAndShow to show again.
            System.Int32 i = lPanel.Count - 1;
            if (i >= 0)
            {
                StackablePanel pp = (StackablePanel)lPanel[i];
                pp.Hide();
            }
            lPanel.Add(p);
            lPanelNumber.Add(n);
            p.Show();
            affichageCourant = n;
        }

        // pop the previous panelfrom the stack, and show the last one
        public void PopAndShow()
        {
            if (ip != null)
                ip.Enabled = false;

            System.Int32 i = lPanel.Count - 1;
            if (i >= 0)
            {
                StackablePanel cur_p = (StackablePanel)lPanel[i];
                cur_p.Hide();
                lPanel.RemoveAt(i);
                lPanelNumber.RemoveAt(i);
                i--;
            }
            // If the popped panel was the only one, nothing is shown and affichageCourant keeps
            // the popped panel's number.
            if (i >= 0)
            {
                StackablePanel new_p = (StackablePanel)lPanel[i];
                new_p.Show();
                // The number was stored boxed in the ArrayList and is converted back here.
                affichageCourant = System.Convert.ToInt32(lPanelNumber[i]);
            }
        }

        // pop the current panelfrom the stack, and show the current one
        public void PopAndShow(StackablePanel p, int n)
        {
            if (ip != null)
                ip.Enabled = false;

            // on pop par le dernier	
            System.Int32 i = lPanel.Count - 1;
            // Replaces the top panel: the one below stays hidden throughout, and on an empty stack
            // this is a plain push.
            if (i >= 0)
            {
                StackablePanel cur_p = (StackablePanel)lPanel[i];
                cur_p.Hide();
                lPanel.RemoveAt(i);
                lPanelNumber.RemoveAt(i);
            }

            lPanel.Add(p);
            lPanelNumber.Add(n);
            p.Show();
            affichageCourant = n;
        }

        public void PopAllAndShow(StackablePanel p, int n)
        {
            if (ip != null)
                ip.Enabled = false;
            // Every panel is hidden, including covered ones already hidden, before the stack is
            // cleared and p becomes its only entry.
            for (System.Int32 i = 0, max = lPanel.Count; i < max; i++)
            {
                StackablePanel cur_p = (StackablePanel)lPanel[i];
                cur_p.Hide();
            }
            lPanel.Clear();
            lPanelNumber.Clear();

            lPanel.Add(p);
            lPanelNumber.Add(n);
            p.Show();
            affichageCourant = n;
        }

        public int GetAffichageCourant()
        {
            return affichageCourant;
        }


    }





}
