/*
 * Keeps a read-only grid of SIMs. DisplayBasedSims rebuilds the whole grid from a list, and
 * UpdateBasedSim rewrites the two balance cells of the rows that match a SIM's phone number. Both
 * UpdateSimbalanceinvoker methods only forward to UpdateBasedSim. A call from another thread is
 * posted and returns at once, so the grid changes later, on the UI thread.
 */
using SimServerApp.Tools;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SimServerApp
{
    /// <summary>
    /// One grid row per SIM. The SIM jobs call in from worker threads, so each update goes through
    /// BeginInvoke when InvokeRequired.
    /// </summary>
    public partial class DashBoard : Form
    {
        public DashBoard()
        {
            InitializeComponent();
        }

        public void DisplayBasedSims(List<BasedSim> basedSims)
        {
            if (InvokeRequired)
            {
                // BeginInvoke does not wait, so the list is read when the UI thread runs the call,
                // not when this call returns.
                BeginInvoke(new Action<List<BasedSim>>(DisplayBasedSims), basedSims);
                return;
            }
            // Clearing first makes each call replace the rows, and an empty list leaves the grid
            // empty.
            dataGridView1.Rows.Clear();
            foreach (BasedSim basedSim in basedSims)
            {
                // Rows.Add fills cells by position, so these values must stay in the designer's
                // column order: PhoneNumber, SimOperator, Port, Balance, BalanceTwo.
                dataGridView1.Rows.Add(basedSim.PhoneNumber, basedSim.SimOperator.ToString(), basedSim.Port, basedSim.BalanceD, basedSim.BalanceTwo);
            }
        }

        public void UpdateBasedSim(BasedSim basedSim)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<BasedSim>(UpdateBasedSim), basedSim);
                return;
            }
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Every row with this number is updated, and none if there is no such row.
                // Operator and port keep the values DisplayBasedSims wrote.
                if ((string)row.Cells["PhoneNumber"].Value == basedSim.PhoneNumber)
                {
                    row.Cells["Balance"].Value = basedSim.BalanceD;
                    row.Cells["BalanceTwo"].Value = basedSim.BalanceTwo;
                }
            }
        }

        /// <summary>
        /// Forwards unchanged, so UpdateBasedSim still handles the switch to the UI thread.
        /// </summary>
        public void UpdateSimbalanceinvoker(BasedSim basedSim)
        {
            UpdateBasedSim(basedSim);
        }

        public void UpdateSimbalanceinvokerTwo(BasedSim basedSim)
        {
            UpdateBasedSim(basedSim);
        }
    }
}
