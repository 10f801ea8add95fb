/*
 * Drives one scanner through a client API, shows each scanned document as a grid row with its
 * front and back images, and lets the user save those images as files. The Connect button creates
 * the API object, and every API call and message handler depends on it; when it is null, the form
 * is disconnected. API messages arrive on another thread and are marshalled onto the GUI thread,
 * where they update the buttons, the batch labels, the document buffer and the speed figure. The
 * grid and the buffer stay paired by position: the first cell of each row holds that row's 1-based
 * index into the buffer.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using iFX_SimpleDocAPI;
using CAControlComms;

namespace DalvoRia
{
    public partial class ViewerForm : Form
    {
        /// <summary>
        /// Null means no connection; every handler that uses the API checks this first, and each
        /// disconnect path sets it back to null.
        /// </summary>
        private IfxApi ifxApi;
        /// <summary>
        /// Name of the first device listed at connect time; it is passed to every per-device call.
        /// </summary>
        private String ifxName;
        private object apiExeLock;

        /// <summary>
        /// Holds the received documents in arrival order; entry i belongs to the grid row whose
        /// first cell shows i + 1.
        /// </summary>
        private List<Document> docBuf;
        /// <summary>
        /// Tick count of the first document in the current run; zero means none has arrived yet, so
        /// the next document starts the clock and no speed is shown.
        /// </summary>
        private long scanningTime;
        /// <summary>
        /// Set while a document is being added, so the CellEnter events raised by selecting the new
        /// row do not reload the images a second time.
        /// </summary>
        private bool docAddInProgress;
        /// <summary>
        /// Delegate type for Invoke; it takes object so the message can pass through the argument
        /// array.
        /// </summary>
        private delegate void ApiMsgHandler(Object msg);

        public ViewerForm()
        {
            InitializeComponent();
            // Lay the pictures out again once the split panels have their shown size.
            Shown += ViewerForm_SizeChanged;
            ifxApi = null;
            ifxName = "";
            apiExeLock = new object();
            // Also creates the first document buffer, which ApiMsgDocument and the grid handlers
            // need.
            ClearDocData();
        }

        private void ClearDocData()
        {
            docBuf = new List<Document>();
            dataGridView.Rows.Clear();
            docAddInProgress = false;

            picboxFront.Image = null;
            picboxBack.Image = null;
            scanningTime = 0;

            lblBatch.Text = "Batch Number:";
            lblSubBatch.Text = "Sub-batch Number:";
            lblSpeed.Text = "Speed:";
        }

        private void ViewerForm_SizeChanged(object sender, EventArgs e)
        {
            ReadjustViewerForm();
        }

        private void splitImgData_SplitterMoved(object sender, SplitterEventArgs e)
        {
            ReadjustViewerForm();
        }

        /// <summary>
        /// Lays out the split container and the two pictures side by side. For example, a 624x442
        /// client area gives a 600x349 split, two pictures 295 wide, and the back picture starting
        /// at x = 305.
        /// </summary>
        private void ReadjustViewerForm()
        {
            // Skips the layout while the form is below its minimum size, so widths and heights
            // cannot go negative.
            if (Size.Width < MinimumSize.Width || Size.Height < MinimumSize.Height)
                return;

            int width = ClientSize.Width;
            int height = ClientSize.Height;
            splitImgData.Width = width - 24;
            splitImgData.Height = height - 93;

            picboxFront.Left = 0;
            picboxFront.Top = 0;
            picboxFront.Width = splitImgData.Width / 2 - 5;
            picboxFront.Height = splitImgData.Panel1.Height;

            picboxBack.Left = splitImgData.Width / 2 + 5;
            picboxBack.Top = 0;
            picboxBack.Width = splitImgData.Width / 2 - 5;
            picboxBack.Height = splitImgData.Panel1.Height;
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("CA DocView Version 1.0" +
                            "\nTorlalor Cynono, Corp.", "About");
        }

        private void ViewerForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (ifxApi != null)
            {
                ifxApi.Dispose();
            }
        }

        /// <summary>
        /// Receives API messages from the Data Receiver.
        /// This is an event handler delegate function that is called by the API object and triggered by a separate thread; so the message must be posted
        /// to the GUI thread to be processed.
        /// </summary>
        private void ApiMsgReceived(CAMessage msg)
        {
            // Invoke blocks this worker thread until the GUI thread has handled the message, so
            // messages are processed one at a time and in order.
            Object[] argObjArray = { msg };
            ApiMsgHandler messageHandler = new ApiMsgHandler(ApiMessageHandler);
            Invoke(messageHandler, argObjArray);
        }

        /// <summary>
        /// This is the message handler that processes all API messages.
        /// </summary>
        private void ApiMessageHandler(object msg)
        {
            lock (apiExeLock)
            {
                CAMessage camsg = (CAMessage)msg;
                // Each case casts the message to the class that matches its Type; end-of-batch,
                // end-of-sub-batch, connected and unknown types are ignored.
                switch (camsg.Type)
                {
                    case CAMessageType.CountingStarted:
                        ApiMsgCountingStarted();
                        break;
                    case CAMessageType.CountingStopped:
                        ApiMsgCountingStopped();
                        break;
                    case CAMessageType.StartBatch:
                        ApiMsgStartBatch((StartBatch)msg);
                        break;
                    case CAMessageType.StartSub:
                        ApiMsgStartSub((StartSub)msg);
                        break;
                    case CAMessageType.Document:
                        ApiMsgDocument((Document)msg);
                        break;
                    case CAMessageType.DevDisconnected:
                        ApiMsgDevDisconnected((DevDisconnected)msg);
                        break;
                    case CAMessageType.CAErrorMessage:
                        ApiMsgErrorMessage((CAErrorMessage)msg);
                        break;
                    case CAMessageType.EndBatch:
                    case CAMessageType.EndSub:
                    case CAMessageType.DevConnected:
                    default:
                        break;
                }
            }
        }

        private void ApiMsgErrorMessage(CAErrorMessage msg)
        {
            // Reacts only while connected and only when the text contains "connection lost" in any
            // letter case; other error messages are ignored.
            if (ifxApi != null && msg.Message.ToLower().Contains("connection lost"))
            {
                // Resets the form to the disconnected state, as a device disconnect does.
                ifxApi = null;
                ifxName = "";
                btnConDis.Text = "Connect";
                btnStart.Enabled = false;
                btnStop.Enabled = false;
                ClearDocData();
                MessageBox.Show("Lost connection to the Data Receiver service.", "iFX Disconnected");
            }
        }

        private void ApiMsgDevDisconnected(DevDisconnected msg)
        {
            ifxApi = null;
            ifxName = "";
            btnConDis.Text = "Connect";
            btnStart.Enabled = false;
            btnStop.Enabled = false;
            ClearDocData();
            MessageBox.Show("iFX Scanner has been disconnected.", "iFX Disconnected");
        }

        private void ApiMsgCountingStarted()
        {
            btnStart.Enabled = false;
            btnStop.Enabled = true;
        }

        private void ApiMsgCountingStopped()
        {
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            dataGridView.Focus();
        }

        private void ApiMsgStartBatch(StartBatch msg)
        {
            lblBatch.Text = "Batch Number: " + msg.BatchNumber;
        }

        private void ApiMsgStartSub(StartSub msg)
        {
            lblSubBatch.Text = "Sub-batch Number: " + msg.SubBatchNumber;
        }

        private void ApiMsgDocument(Document doc)
        {
            // The flag is cleared again at the end of this method, after the new row has been
            // selected and its images shown.
            docAddInProgress = true;
            docBuf.Add(doc);

            String[] newRow = new String[4];
            // Stores the 1-based buffer position, not the sequence number, because CellEnter and
            // the save handler subtract one from it to index docBuf.
            newRow[0] = docBuf.Count.ToString();
            newRow[1] = doc.SequenceNumber.ToString();
            newRow[2] = doc.DocType;
            newRow[3] = doc.Serial;

            dataGridView.Rows.Add(newRow);
            // The new row is the last one; selecting it and scrolling to it keeps the latest
            // document in view.
            int rowCount = dataGridView.Rows.Count - 1;
            dataGridView.Rows[rowCount].Selected = true;
            dataGridView.FirstDisplayedScrollingRowIndex = rowCount;

            if (doc.FrontImage != null)
            {
                picboxFront.Image = Image.FromStream(new MemoryStream(doc.FrontImage));
            }
            else
            {
                picboxFront.Image = null;
            }

            if (doc.BackImage != null)
            {
                picboxBack.Image = Image.FromStream(new MemoryStream(doc.BackImage));
            }
            else
            {
                picboxBack.Image = null;
            }
            picboxFront.Refresh();
            picboxBack.Refresh();
            dataGridView.Refresh();

            // Ticks are 100 ns each, so 600,000,000 ticks make one minute. For example, 11 rows
            // over 5 seconds (50,000,000 ticks) gives 11 / 50,000,000 * 600,000,000 = 132, plus
            // 0.5, truncated to 132. Adding 0.5 before the cast rounds to the nearest whole
            // number.
            if (scanningTime != 0)
            {
                long thisCheckTime = DateTime.Now.Ticks;
                long timeDiff = thisCheckTime - scanningTime;
                double speed = ((rowCount + 1.0) / timeDiff) * 600000000.0 + 0.5;
                long lspeed = (long)speed;
                lblSpeed.Text = "Speed: " + lspeed.ToString() + " (bpm)";
            }
            else
            {
                scanningTime = DateTime.Now.Ticks;
            }

            docAddInProgress = false;
        }

        private void btnConDis_Click(object sender, EventArgs e)
        {
            if (ifxApi == null)
            {
                // The API is kept in a local variable until init succeeds, so a failed init leaves
                // ifxApi null.
                IfxApi apiLocal = new IfxApi();

                ifxName = "";
                // The message handler is registered before init, so messages raised during or
                // right after the connection reach the form.
                apiLocal.apiMsgEvent += new API_MsgReceived(ApiMsgReceived);
                ApiResultCode apiRet = apiLocal.API_ClientInit("127.0.0.1", 5156);
                if (apiRet != ApiResultCode.Success)
                {
                    MessageBox.Show("Cannot connect to iFX API\nMake sure DataReceiver.exe service is running.", "Connect Error");
                    ifxApi = null;
                    return;
                }
                ifxApi = apiLocal;

                String[] devList = null;
                apiRet = ifxApi.API_ListAvailDev(ref devList);
                // Fails when the call fails, when the list is empty, or when the first name is
                // empty; only the first device is used.
                if (apiRet != ApiResultCode.Success || devList.Length < 1 || devList[0] == "")
                {
                    MessageBox.Show("Cannot get available iFX scanners.", "List Error");
                    ifxApi.Dispose();
                    ifxApi = null;
                    return;
                }
                ifxName = devList[0];

                apiRet = ifxApi.API_ConnectDev(ifxName);
                if (apiRet != ApiResultCode.Success)
                {
                    MessageBox.Show("Cannot connect to iFX scanner.", "Connect Error");
                    ifxApi.Dispose();
                    ifxApi = null;
                    return;
                }

                btnConDis.Text = "Disconnect";
                btnStart.Enabled = true;
                btnStop.Enabled = false;
            }
            else
            {
                // Disconnecting resets the buttons and clears every buffered document and image.
                ifxApi.API_DisconnectDev(ifxName);
                ifxApi.Dispose();
                ifxApi = null;
                ifxName = "";
                btnConDis.Text = "Connect";
                btnStart.Enabled = false;
                btnStop.Enabled = false;
                ClearDocData();
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            if (ifxApi != null)
            {
                ApiResultCode apiRet = ifxApi.API_StartScanning(ifxName);
                if (apiRet != ApiResultCode.Success)
                {
                    MessageBox.Show("Cannot start scanning", "iFX Scanner Error");
                }
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (ifxApi != null)
            {
                ApiResultCode apiRet = ifxApi.API_StopScanning(ifxName);
                if (apiRet != ApiResultCode.Success)
                {
                    MessageBox.Show("Cannot stop scanning", "iFX Scanner Error");
                }
            }
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ifxApi != null)
            {
                // The settings dialog gets the live API and device name; any exception it throws
                // is swallowed, so the main form stays open.
                SettingsForm sf = new SettingsForm(ifxApi, ifxName);
                try
                {
                    sf.ShowDialog();
                }
                catch (Exception) { }
            }
            else
            {
                MessageBox.Show("There is no iFX device connected.", "Not Connected");
            }
        }

        private void dataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Shows the images of the row the user moves to, by reading the row's 1-based index
            // from its first cell.
            if (!docAddInProgress)
            {
                try
                {
                    // With no selected row this throws and the catch ignores it, so the pictures
                    // stay as they are.
                    DataGridViewRow dgvRow = dataGridView.SelectedRows[0];
                    int rowNum = Convert.ToInt32(dgvRow.Cells[0].Value) - 1;

                    // Guards against an index beyond the buffer, for example while rows and buffer
                    // are being cleared.
                    if (docBuf.Count > rowNum)
                    {
                        if (docBuf[rowNum].FrontImage != null)
                        {
                            picboxFront.Image = Image.FromStream(new MemoryStream(docBuf[rowNum].FrontImage));
                        }
                        else
                        {
                            picboxFront.Image = null;
                        }
                        picboxFront.Refresh();

                        if (docBuf[rowNum].BackImage != null)
                        {
                            picboxBack.Image = Image.FromStream(new MemoryStream(docBuf[rowNum].BackImage));
                        }
                        else
                        {
                            picboxBack.Image = null;
                        }
                        picboxBack.Refresh();

                        dataGridView.Refresh();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Same reset as ClearDocData, but the connection and the buttons are kept.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            docBuf = new List<Document>();
            dataGridView.Rows.Clear();
            picboxFront.Image = null;
            picboxBack.Image = null;
            scanningTime = 0;

            lblBatch.Text = "Batch Number:";
            lblSubBatch.Text = "Sub-batch Number:";
            lblSpeed.Text = "Speed:";

            // Asks for a collection right after the buffer and images are dropped, so their memory
            // can be reclaimed.
            GC.Collect();
        }

        private void cxMenuSave_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu opens either way; only its enabled state changes, so Save cannot be clicked
            // while both pictures are empty.
            if (picboxFront.Image == null && picboxBack.Image == null)
            {
                cxMenuSave.Enabled = false;
            }
            else
            {
                cxMenuSave.Enabled = true;
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "TIF Image|*.tif|All Files|*.*";
            sfd.Title = "Save Document Images";
            sfd.ShowDialog();

            // The dialog result is not checked; an empty file name stands for a cancelled dialog.
            if (sfd.FileName != "")
            {
                // Uses the selected row's 1-based index, like CellEnter, to find the document
                // whose raw image bytes are written out.
                int rowNum = Convert.ToInt32(dataGridView.SelectedRows[0].Cells[0].Value) - 1;
                try
                {
                    // The chosen extension is stripped and "_front.tif" and "_back.tif" are added,
                    // so one name produces two files; a name with no dot throws, nothing is saved
                    // and the error is shown.
                    string subName = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('.'));

                    // Each side is written only when its bytes are present, so a document with a
                    // single side produces a single file.
                    if (docBuf[rowNum].FrontImage != null)
                    {
                        System.IO.File.WriteAllBytes(subName + "_front.tif", docBuf[rowNum].FrontImage);
                    }
                    if (docBuf[rowNum].BackImage != null)
                    {
                        System.IO.File.WriteAllBytes(subName + "_back.tif", docBuf[rowNum].BackImage);
                    }
                }
                catch (Exception ex)
                {
                    // Any I/O or naming error is shown to the user, and no retry is made.
                    MessageBox.Show("Cannot save the images: " + ex.Message, "Save Error");
                }
            }
        }
    }
}
