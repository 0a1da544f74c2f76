using SimServerApp.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SimServerApp
{
    public partial class ScanForm : Form
    {
        /// <summary>
        /// Working copy of the scanned list. Grid edits change these objects, and Submit saves only
        /// the entries marked Active.
        /// </summary>
        List<SIMNotReady> scannedSims = new List<SIMNotReady>();
        public ScanForm()
        {
            InitializeComponent();
        }

        private void scanButton_Click(object sender, EventArgs e)
        {
            // The scan blocks for many seconds on each port, so it runs off the UI thread. The
            // form is passed so the scanner can call back when it is done.
            Thread thread = new Thread(new ParameterizedThreadStart(AtCommand.Scanner));
            thread.Start(this);
        }


        /// <summary>
        /// Called from the scanner thread. The list is reread from the file and handed over as an
        /// XML string, because the grid must be filled on the UI thread through BeginInvoke.
        /// </summary>
        public void DisplayScannedSims()
        {
            scannedSims = (List<SIMNotReady>)Serializer.DeSerialiseFromfile(typeof(List<SIMNotReady>), AtCommand.pathForSims);


            // This second read is only turned into XML for the grid. Edits are applied to
            // scannedSims, not to this list.
            List<SIMNotReady> sims = (List<SIMNotReady>)Serializer.DeSerialiseFromfile(typeof(List<SIMNotReady>), AtCommand.pathForSims);

            string serialisedata = Serializer.SerialiseToString(sims);
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ParameterizedThreadStart(SetListOfSimsToGrid), serialisedata);
            }
            else
            {
                SetListOfSimsToGrid(serialisedata);
            }

        }
        public void SetListOfSimsToGrid(object obj)
        {

            string converting = (string)obj;

            DataSet dataSet = new DataSet();
            // Turns the serialised list into a table. Each field of the saved objects becomes a
            // column, which is why the cells can be looked up by "PhoneNumber", "Pin" and
            // "Active".
            dataSet.ReadXml(new StringReader(converting));
            // An empty list gives no table, and the grid is cleared.
            if (dataSet.Tables.Count > 0)
            {
                dataGridView1.DataSource = dataSet.Tables[0];
                DataGridViewCheckBoxColumn cb = new DataGridViewCheckBoxColumn();
                cb.Name = "isactive";
                // The checkbox column is added once, so scanning again reuses it.
                if (!dataGridView1.Columns.Contains("isactive"))
                    dataGridView1.Columns.Add(cb);

                // Every row starts out checked. This only sets the grid, so scannedSims entries stay
                // as loaded until a cell edit copies the row state back.
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {

                    dataGridView1.Rows[row.Index].Cells["isactive"].Value = true;
                    dataGridView1.Rows[row.Index].Cells["Active"].Value = "true";

                }

            }
            else
            {
                dataGridView1.DataSource = null;
            }
        }

        /// <summary>
        /// Writes only active sims to pathForActiveSims and replaces any earlier content, so an
        /// empty selection saves an empty list.
        /// </summary>
        private void submitButton_Click(object sender, EventArgs e)
        {
            List<SIMNotReady> activeSims = new List<SIMNotReady>();
            foreach (var item in scannedSims)
            {

                if (item.Active)
                {
                    activeSims.Add(item);
                    Console.WriteLine(item.PhoneNumber + " " + item.Pin);
                    Console.WriteLine("active");
                }
                else
                {
                    Console.WriteLine("not active");

                }
            }
            Serializer.SerialiseToFile(activeSims, AtCommand.pathForActiveSims);

        }

        /// <summary>
        /// Rows are matched to scannedSims by phone number, so two sims with the same number always
        /// update the first match. A missing match, or an empty Pin or PhoneNumber cell, throws and
        /// the edit is dropped with only a console message.
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {



            try
            {
                scannedSims.Find(u => u.PhoneNumber == dataGridView1.Rows[e.RowIndex].Cells["PhoneNumber"].Value.ToString()).Pin = dataGridView1.Rows[e.RowIndex].Cells["Pin"].Value.ToString();
                // The checkbox is the source of truth. The text "Active" column is kept in step so
                // both show the same state.
                if ((bool)dataGridView1.Rows[e.RowIndex].Cells["isactive"].Value)
                {
                    scannedSims.Find(u => u.PhoneNumber == dataGridView1.Rows[e.RowIndex].Cells["PhoneNumber"].Value.ToString()).Active = true;
                    dataGridView1.Rows[e.RowIndex].Cells["Active"].Value = "true";
                }
                else
                {
                    scannedSims.Find(u => u.PhoneNumber == dataGridView1.Rows[e.RowIndex].Cells["PhoneNumber"].Value.ToString()).Active = false;
                    dataGridView1.Rows[e.RowIndex].Cells["Active"].Value = "false";
                }



            }
            catch (Exception ex)
            {
                Console.WriteLine("errorrrr");
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            //starting universal script

            this.Hide();
            UniversalScript.Start();


        }
        /// <summary>
        /// Can be called from any thread. Off the UI thread the Show is posted through BeginInvoke.
        /// </summary>
        public void ShowThisForm()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ParameterizedThreadStart(ShowThis), this);
            }
            else
            {

                Show();
            }
        }
        void ShowThis(object obj)
        {
            Show();
        }
    }
}
