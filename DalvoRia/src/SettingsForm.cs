/*
 * Loads a scanner device's configuration into a Windows Forms dialog of radio buttons and
 * checkboxes, and writes the chosen options back through the same IfxApi object when the user
 * saves. The constructor reads the configuration with API_GetDevCfg and checks the control that
 * matches each field. SetSettings then reads the controls in the same order to build a new
 * API_DevCfg and sends it with API_SetDevCfg. Batch reconciliation is read and written through its
 * own API calls rather than through the configuration object. Event handlers keep Face and Orient
 * mutually exclusive and limit which document-type Enabled boxes can be checked together.
 */
using iFX_SimpleDocAPI;

#pragma warning disable 1591

namespace DalvoRia
{
    /// <summary>
    /// Holds the API handle and the device name for the life of the dialog. Every value the user
    /// can change lives only in control state until Save is clicked.
    /// </summary>
    public class SettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// API object used for loading in the constructor and for saving in SetSettings; the form
        /// never replaces it.
        /// </summary>
        private IfxApi ifxApi;
        /// <summary>
        /// Device name passed to both API_GetDevCfg and API_SetDevCfg, so the save goes to the same
        /// device the values were read from.
        /// </summary>
        private string ifxName;

        /// <summary>
        /// Controls must exist before any Checked property is set, so InitializeComponent runs
        /// first. If a config value matches none of the expected strings, no button in that group
        /// is checked, and SetSettings will later leave the matching field unset.
        /// </summary>
        public SettingsForm(IfxApi deviceApi, string deviceName)
        {
            InitializeComponent();

            ifxApi = deviceApi;
            ifxName = deviceName;

            // Starts as null and is filled through the ref parameter. It is read only when the
            // call reports Success.
            API_DevCfg deviceConfig = null;
            if (ifxApi.API_GetDevCfg(ifxName,ref deviceConfig) == ApiResultCode.Success)
            {
                // The comparisons below use lowercase strings while SetSettings writes uppercase
                // ones, so they match only if the values are lowercase after this call; nothing is
                // assigned from it.
                deviceConfig.ToLower();
                // Mode is matched with Contains because it is a compound value. A mode saved as
                // MIXED-ORIENT and read back as mixed-orient checks rbMixed here and cbOrient
                // below.
                if (deviceConfig.Mode.Contains("stranger"))
                {
                    rbStranger.Checked = true;
                }
                else if (deviceConfig.Mode.Contains("mixed"))
                {
                    rbMixed.Checked = true;
                }
                else if (deviceConfig.Mode.Contains("sort"))
                {
                    rbSort.Checked = true;
                }
                // Face is tested before Orient, so a Mode containing both words checks only
                // cbFace. Setting Checked in code does not raise the Click handlers that clear the
                // other box.
                if (deviceConfig.Mode.Contains("face"))
                {
                    cbFace.Checked = true;
                }
                else if (deviceConfig.Mode.Contains("orient"))
                {
                    cbOrient.Checked = true;
                }
                // Speed, AutoStart and Currency need an exact string match. A value outside these
                // lists, such as a speed of 900, leaves that whole radio group unchecked.
                if (deviceConfig.Speed == "600")
                {
                    rbSpeed600.Checked = true;
                }
                else if (deviceConfig.Speed == "800")
                {
                    rbSpeed800.Checked = true;
                }
                else if (deviceConfig.Speed == "1000")
                {
                    rbSpeed1000.Checked = true;
                }
                else if (deviceConfig.Speed == "1200")
                {
                    rbSpeed1200.Checked = true;
                }
                else if (deviceConfig.Speed == "1600")
                {
                    rbSpeed1600.Checked = true;
                }
                if (deviceConfig.AutoStart == "on")
                {
                    rbAutoOn.Checked = true;
                }
                else if (deviceConfig.AutoStart == "off")
                {
                    rbAutoOff.Checked = true;
                }
                if (deviceConfig.Currency == "usd")
                {
                    rbUsd.Checked = true;
                }
                else if (deviceConfig.Currency == "eur")
                {
                    rbEur.Checked = true;
                }
                else if (deviceConfig.Currency == "try")
                {
                    rbTry.Checked = true;
                }
                else if (deviceConfig.Currency == "cad")
                {
                    rbCad.Checked = true;
                }
                else if (deviceConfig.Currency == "gbp")
                {
                    rbGbp.Checked = true;
                }
                else if (deviceConfig.Currency == "jod")
                {
                    rbJod.Checked = true;
                }
                // Each Enabled flag can only check its box, never clear it; the designer code
                // leaves all boxes unchecked. Setting Checked here raises CheckedChanged, so the
                // exclusion handlers also run during loading.
                if (deviceConfig.SlipEnabled)
                {
                    cbDepSlip.Checked = true;
                }
                if (deviceConfig.CurrencyEnabled)
                {
                    cbNoteEnable.Checked = true;
                }
                // Each document type (notes, checks, tickets and generic documents) has four
                // settings of the same shape: DPI of 100 or 200, size opt or full, facing faceonly
                // or both, and depth 2, 16 or 256.
                if (deviceConfig.CurrencyDpi == "100")
                {
                    rbNote100dpi.Checked = true;
                }
                else if (deviceConfig.CurrencyDpi == "200")
                {
                    rbNote200dpi.Checked = true;
                }
                if (deviceConfig.CurrencySize == "opt")
                {
                    rbNoteOpt.Checked = true;
                }
                else if (deviceConfig.CurrencySize == "full")
                {
                    rbNoteFull.Checked = true;
                }
                if (deviceConfig.CurrencyFacing == "faceonly")
                {
                    rbNoteFace.Checked = true;
                }
                else if (deviceConfig.CurrencyFacing == "both")
                {
                    rbNoteBoth.Checked = true;
                }
                // Depth is stored as a count of gray levels, while the button names give the bit
                // width: 2 = 2^1 is 1 bit, 16 = 2^4 is 4 bits and 256 = 2^8 is 8 bits.
                if (deviceConfig.CurrencyDepth == "2")
                {
                    rbNote1bit.Checked = true;
                }
                else if (deviceConfig.CurrencyDepth == "16")
                {
                    rbNote4bit.Checked = true;
                }
                else if (deviceConfig.CurrencyDepth == "256")
                {
                    rbNote8bit.Checked = true;
                }
                // Loading order decides conflicts. If the device reports both notes and checks
                // enabled, cbNoteEnable is checked above and then cleared by
                // cbCheckEnable_CheckedChanged here, so only Checks stays enabled.
                if (deviceConfig.CheckEnabled)
                {
                    cbCheckEnable.Checked = true;
                }
                if (deviceConfig.CheckDpi == "100")
                {
                    rbCheck100dpi.Checked = true;
                }
                else if (deviceConfig.CheckDpi == "200")
                {
                    rbCheck200dpi.Checked = true;
                }
                if (deviceConfig.CheckSize == "opt")
                {
                    rbCheckOpt.Checked = true;
                }
                else if (deviceConfig.CheckSize == "full")
                {
                    rbCheckFull.Checked = true;
                }
                if (deviceConfig.CheckFacing == "faceonly")
                {
                    rbCheckFace.Checked = true;
                }
                else if (deviceConfig.CheckFacing == "both")
                {
                    rbCheckBoth.Checked = true;
                }
                if (deviceConfig.CheckDepth == "2")
                {
                    rbCheck1bit.Checked = true;
                }
                else if (deviceConfig.CheckDepth == "16")
                {
                    rbCheck4bit.Checked = true;
                }
                else if (deviceConfig.CheckDepth == "256")
                {
                    rbCheck8bit.Checked = true;
                }
                if (deviceConfig.TicketEnabled)
                {
                    cbTicketEnable.Checked = true;
                }
                if (deviceConfig.TicketDpi == "100")
                {
                    rbTicket100dpi.Checked = true;
                }
                else if (deviceConfig.TicketDpi == "200")
                {
                    rbTicket200dpi.Checked = true;
                }
                if (deviceConfig.TicketSize == "opt")
                {
                    rbTicketOpt.Checked = true;
                }
                else if (deviceConfig.TicketSize == "full")
                {
                    rbTicketFull.Checked = true;
                }
                if (deviceConfig.TicketFacing == "faceonly")
                {
                    rbTicketFace.Checked = true;
                }
                else if (deviceConfig.TicketFacing == "both")
                {
                    rbTicketBoth.Checked = true;
                }
                if (deviceConfig.TicketDepth == "2")
                {
                    rbTicket1bit.Checked = true;
                }
                else if (deviceConfig.TicketDepth == "16")
                {
                    rbTicket4bit.Checked = true;
                }
                else if (deviceConfig.TicketDepth == "256")
                {
                    rbTicket8bit.Checked = true;
                }
                if (deviceConfig.GenDocEnabled)
                {
                    cbGenEnable.Checked = true;
                }
                if (deviceConfig.GenDocDpi == "100")
                {
                    rbGen100dpi.Checked = true;
                }
                else if (deviceConfig.GenDocDpi == "200")
                {
                    rbGen200dpi.Checked = true;
                }
                if (deviceConfig.GenDocSize == "opt")
                {
                    rbGenOpt.Checked = true;
                }
                else if (deviceConfig.GenDocSize == "full")
                {
                    rbGenFull.Checked = true;
                }
                if (deviceConfig.GenDocFacing == "faceonly")
                {
                    rbGenFace.Checked = true;
                }
                else if (deviceConfig.GenDocFacing == "both")
                {
                    rbGenBoth.Checked = true;
                }
                if (deviceConfig.GenDocDepth == "2")
                {
                    rbGen1bit.Checked = true;
                }
                else if (deviceConfig.GenDocDepth == "16")
                {
                    rbGen4bit.Checked = true;
                }
                else if (deviceConfig.GenDocDepth == "256")
                {
                    rbGen8bit.Checked = true;
                }
                // Reconciliation state comes from a separate API call, not from deviceConfig. One
                // of its two buttons is always checked after a successful load.
                if (ifxApi.API_IsBatchReconciliationOn())
                {
                    rbReconOn.Checked = true;
                }
                else
                {
                    rbReconOff.Checked = true;
                }
            }
            else
            {
                // Reached when API_GetDevCfg returns any code other than Success; all controls
                // stay in their designer state.
                System.Windows.Forms.MessageBox.Show("iFX Scanner is not responding.", "iFX Not Responding");
                Close();
            }
        }

        /// <summary>
        /// Builds a new configuration from control state instead of editing the one read in the
        /// constructor. Any field the form does not set keeps whatever value new API_DevCfg() gives
        /// it. Each if/else-if chain follows one radio group, and radio buttons in one container
        /// are mutually exclusive, so at most one branch per group can match.
        /// </summary>
        private void SetSettings()
        {
            API_DevCfg dc = new API_DevCfg();
            // The base mode is written first and the Face or Orient suffix is appended after it.
            // For example, rbSort with cbFace gives SORT-FACE, which the constructor splits apart
            // again with Contains.
            if (rbStranger.Checked)
            {
                dc.Mode = "STRANGER";
            }
            else if (rbMixed.Checked)
            {
                dc.Mode = "MIXED";
            }
            else if (rbSort.Checked)
            {
                dc.Mode = "SORT";
            }
            // With neither checkbox ticked, the base mode is sent alone, such as STRANGER.
            if (cbFace.Checked)
            {
                dc.Mode += "-FACE";
            }
            else if (cbOrient.Checked)
            {
                dc.Mode += "-ORIENT";
            }
            if (rbSpeed600.Checked)
            {
                dc.Speed = "600";
            }
            else if (rbSpeed800.Checked)
            {
                dc.Speed = "800";
            }
            else if (rbSpeed1000.Checked)
            {
                dc.Speed = "1000";
            }
            else if (rbSpeed1200.Checked)
            {
                dc.Speed = "1200";
            }
            else if (rbSpeed1600.Checked)
            {
                dc.Speed = "1600";
            }
            if (rbAutoOn.Checked)
            {
                dc.AutoStart = "ON";
            }
            else if (rbAutoOff.Checked)
            {
                dc.AutoStart = "OFF";
            }
            if (rbUsd.Checked)
            {
                dc.Currency = "USD";
            }
            else if (rbEur.Checked)
            {
                dc.Currency = "EUR";
            }
            else if (rbTry.Checked)
            {
                dc.Currency = "TRY";
            }
            else if (rbCad.Checked)
            {
                dc.Currency = "CAD";
            }
            else if (rbGbp.Checked)
            {
                dc.Currency = "GBP";
            }
            else if (rbJod.Checked)
            {
                dc.Currency = "JOD";
            }
            // The Enabled flags are only ever set to true here. An unchecked box leaves the flag
            // at the value the new object starts with.
            if (cbDepSlip.Checked)
            {
                dc.SlipEnabled = true;
            }
            if (cbNoteEnable.Checked)
            {
                dc.CurrencyEnabled = true;
            }
            if (rbNote100dpi.Checked)
            {
                dc.CurrencyDpi = "100";
            }
            else if (rbNote200dpi.Checked)
            {
                dc.CurrencyDpi = "200";
            }
            if (rbNoteOpt.Checked)
            {
                dc.CurrencySize = "OPT";
            }
            else if (rbNoteFull.Checked)
            {
                dc.CurrencySize = "FULL";
            }
            if (rbNoteFace.Checked)
            {
                dc.CurrencyFacing = "FACEONLY";
            }
            else if (rbNoteBoth.Checked)
            {
                dc.CurrencyFacing = "BOTH";
            }
            // These depth strings match the ones the constructor compares against, so a saved
            // value reloads onto the same button.
            if (rbNote1bit.Checked)
            {
                dc.CurrencyDepth = "2";
            }
            else if (rbNote4bit.Checked)
            {
                dc.CurrencyDepth = "16";
            }
            else if (rbNote8bit.Checked)
            {
                dc.CurrencyDepth = "256";
            }
            if (cbCheckEnable.Checked)
            {
                dc.CheckEnabled = true;
            }
            if (rbCheck100dpi.Checked)
            {
                dc.CheckDpi = "100";
            }
            else if (rbCheck200dpi.Checked)
            {
                dc.CheckDpi = "200";
            }
            if (rbCheckOpt.Checked)
            {
                dc.CheckSize = "OPT";
            }
            else if (rbCheckFull.Checked)
            {
                dc.CheckSize = "FULL";
            }
            if (rbCheckFace.Checked)
            {
                dc.CheckFacing = "FACEONLY";
            }
            else if (rbCheckBoth.Checked)
            {
                dc.CheckFacing = "BOTH";
            }
            if (rbCheck1bit.Checked)
            {
                dc.CheckDepth = "2";
            }
            else if (rbCheck4bit.Checked)
            {
                dc.CheckDepth = "16";
            }
            else if (rbCheck8bit.Checked)
            {
                dc.CheckDepth = "256";
            }
            if (cbTicketEnable.Checked)
            {
                dc.TicketEnabled = true;
            }
            if (rbTicket100dpi.Checked)
            {
                dc.TicketDpi = "100";
            }
            else if (rbTicket200dpi.Checked)
            {
                dc.TicketDpi = "200";
            }
            if (rbTicketOpt.Checked)
            {
                dc.TicketSize = "OPT";
            }
            else if (rbTicketFull.Checked)
            {
                dc.TicketSize = "FULL";
            }
            if (rbTicketFace.Checked)
            {
                dc.TicketFacing = "FACEONLY";
            }
            else if (rbTicketBoth.Checked)
            {
                dc.TicketFacing = "BOTH";
            }
            if (rbTicket1bit.Checked)
            {
                dc.TicketDepth = "2";
            }
            else if (rbTicket4bit.Checked)
            {
                dc.TicketDepth = "16";
            }
            else if (rbTicket8bit.Checked)
            {
                dc.TicketDepth = "256";
            }
            if (cbGenEnable.Checked)
            {
                dc.GenDocEnabled = true;
            }
            if (rbGen100dpi.Checked)
            {
                dc.GenDocDpi = "100";
            }
            else if (rbGen200dpi.Checked)
            {
                dc.GenDocDpi = "200";
            }
            if (rbGenOpt.Checked)
            {
                dc.GenDocSize = "OPT";
            }
            else if (rbGenFull.Checked)
            {
                dc.GenDocSize = "FULL";
            }
            if (rbGenFace.Checked)
            {
                dc.GenDocFacing = "FACEONLY";
            }
            else if (rbGenBoth.Checked)
            {
                dc.GenDocFacing = "BOTH";
            }
            if (rbGen1bit.Checked)
            {
                dc.GenDocDepth = "2";
            }
            else if (rbGen4bit.Checked)
            {
                dc.GenDocDepth = "16";
            }
            else if (rbGen8bit.Checked)
            {
                dc.GenDocDepth = "256";
            }
            // The device configuration is sent first, and reconciliation is then switched with its
            // own call.
            ifxApi.API_SetDevCfg(ifxName, dc);
            // rbReconOff is not tested directly: any state other than rbReconOn being checked
            // disables reconciliation.
            if (rbReconOn.Checked)
            {
                ifxApi.API_EnableBatchReconciliation();
            }
            else
            {
                ifxApi.API_DisableBatchReconciliation();
            }
        }

        /// <summary>
        /// Closes without calling SetSettings, so the form sends nothing to the device.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// SetSettings runs to completion before Close, so every API call happens while the dialog
        /// is still open.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            SetSettings();
            Close();
        }

        /// <summary>
        /// Wired to Click rather than CheckedChanged, so it runs only on user clicks. Clicking Face
        /// clears Orient, leaving at most one mode suffix checked; this also happens when the click
        /// unchecks Face.
        /// </summary>
        private void cbFace_Click(object sender, System.EventArgs e)
        {
            cbOrient.Checked = false;
        }

        /// <summary>
        /// Mirror of cbFace_Click: clicking Orient clears Face.
        /// </summary>
        private void cbOrient_Click(object sender, System.EventArgs e)
        {
            cbFace.Checked = false;
        }

        /// <summary>
        /// Checking Notes clears Checks and Generic but leaves Tickets alone, so notes and tickets
        /// can be enabled together. Clearing a box raises its own CheckedChanged with Checked
        /// false, which does nothing, so the handlers do not loop.
        /// </summary>
        private void cbNoteEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            if(cbNoteEnable.Checked)
            {
                cbCheckEnable.Checked = false;
                cbGenEnable.Checked = false;
            }
        }

        /// <summary>
        /// Checks exclude every other document type: checking this box clears Notes, Tickets and
        /// Generic.
        /// </summary>
        private void cbCheckEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbCheckEnable.Checked)
            {
                cbNoteEnable.Checked = false;
                cbTicketEnable.Checked = false;
                cbGenEnable.Checked = false;
            }
        }

        /// <summary>
        /// Checking Tickets clears Checks and Generic but, like the Notes handler, keeps Notes, so
        /// the two can stay enabled together.
        /// </summary>
        private void cbTicketEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbTicketEnable.Checked)
            {
                cbCheckEnable.Checked = false;
                cbGenEnable.Checked = false;
            }
        }

        /// <summary>
        /// Generic documents exclude all three other types, as the Checks handler does. Across the
        /// four handlers, Checks and Generic each stand alone, while Notes and Tickets can be
        /// combined.
        /// </summary>
        private void cbGenEnable_CheckedChanged(object sender, System.EventArgs e)
        {
            if (cbGenEnable.Checked)
            {
                cbNoteEnable.Checked = false;
                cbTicketEnable.Checked = false;
                cbCheckEnable.Checked = false;
            }
        }

        #region Designer Code

        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RadioButton rbStranger;
        private System.Windows.Forms.RadioButton rbMixed;
        private System.Windows.Forms.RadioButton rbSort;
        private System.Windows.Forms.GroupBox gbMode;
        private System.Windows.Forms.GroupBox gbSpeed;
        private System.Windows.Forms.RadioButton rbSpeed1600;
        private System.Windows.Forms.RadioButton rbSpeed1200;
        private System.Windows.Forms.RadioButton rbSpeed1000;
        private System.Windows.Forms.RadioButton rbSpeed800;
        private System.Windows.Forms.RadioButton rbSpeed600;
        private System.Windows.Forms.GroupBox gbAutoStart;
        private System.Windows.Forms.RadioButton rbAutoOff;
        private System.Windows.Forms.RadioButton rbAutoOn;
        private System.Windows.Forms.GroupBox gbCurrency;
        private System.Windows.Forms.RadioButton rbTry;
        private System.Windows.Forms.RadioButton rbEur;
        private System.Windows.Forms.RadioButton rbUsd;
        private System.Windows.Forms.RadioButton rbJod;
        private System.Windows.Forms.RadioButton rbGbp;
        private System.Windows.Forms.RadioButton rbCad;
        /// <summary>
        /// The mode checkboxes sit in gbMode beside the mode radio buttons. Checkboxes do not take
        /// part in radio grouping, so their exclusivity comes only from the Click handlers.
        /// </summary>
        private System.Windows.Forms.CheckBox cbOrient;
        private System.Windows.Forms.CheckBox cbFace;
        private System.Windows.Forms.GroupBox gbNotesSettings;
        private System.Windows.Forms.RadioButton rbNote100dpi;
        private System.Windows.Forms.RadioButton rbNote200dpi;
        private System.Windows.Forms.RadioButton rbNote8bit;
        private System.Windows.Forms.RadioButton rbNote4bit;
        private System.Windows.Forms.RadioButton rbNote1bit;
        private System.Windows.Forms.GroupBox gbBatchRecon;
        private System.Windows.Forms.RadioButton rbReconOff;
        private System.Windows.Forms.RadioButton rbReconOn;
        private System.Windows.Forms.CheckBox cbNoteEnable;
        /// <summary>
        /// Each Panel holds one row of radio buttons, which makes that row its own exclusive group.
        /// Without the panels, all rows in a GroupBox would share one group and only one button
        /// among them could be checked.
        /// </summary>
        private System.Windows.Forms.Panel pnNoteDpi;
        private System.Windows.Forms.Panel pnNoteGray;
        private System.Windows.Forms.Label lblNoteGray;
        private System.Windows.Forms.Panel pnNoteSize;
        private System.Windows.Forms.Label lblNoteSize;
        private System.Windows.Forms.RadioButton rbNoteFull;
        private System.Windows.Forms.RadioButton rbNoteOpt;
        private System.Windows.Forms.Label lblNoteFacing;
        private System.Windows.Forms.Panel pnNoteFacing;
        private System.Windows.Forms.RadioButton rbNoteBoth;
        private System.Windows.Forms.RadioButton rbNoteFace;
        private System.Windows.Forms.Label lblNoteRes;
        private System.Windows.Forms.GroupBox gbCheckSettings;
        private System.Windows.Forms.CheckBox cbCheckEnable;
        private System.Windows.Forms.Label lblCheckSize;
        private System.Windows.Forms.Label lblCheckRes;
        private System.Windows.Forms.Label lblCheckGray;
        private System.Windows.Forms.Label lblCheckFacing;
        private System.Windows.Forms.Panel pnCheckDpi;
        private System.Windows.Forms.RadioButton rbCheck100dpi;
        private System.Windows.Forms.RadioButton rbCheck200dpi;
        private System.Windows.Forms.Panel pnCheckSize;
        private System.Windows.Forms.RadioButton rbCheckFull;
        private System.Windows.Forms.RadioButton rbCheckOpt;
        private System.Windows.Forms.Panel pnCheckFacing;
        private System.Windows.Forms.RadioButton rbCheckBoth;
        private System.Windows.Forms.RadioButton rbCheckFace;
        private System.Windows.Forms.Panel pnCheckGray;
        private System.Windows.Forms.RadioButton rbCheck1bit;
        private System.Windows.Forms.RadioButton rbCheck4bit;
        private System.Windows.Forms.RadioButton rbCheck8bit;
        private System.Windows.Forms.GroupBox gbTicketSettings;
        private System.Windows.Forms.Label lblTicketRes;
        private System.Windows.Forms.Panel pnTicketFacing;
        private System.Windows.Forms.RadioButton rbTicketBoth;
        private System.Windows.Forms.RadioButton rbTicketFace;
        private System.Windows.Forms.Label lblTicketFacing;
        private System.Windows.Forms.Label lblTicketSize;
        private System.Windows.Forms.Panel pnTicketSize;
        private System.Windows.Forms.RadioButton rbTicketFull;
        private System.Windows.Forms.RadioButton rbTicketOpt;
        private System.Windows.Forms.Label lblTicketGray;
        private System.Windows.Forms.Panel pnTicketGray;
        private System.Windows.Forms.RadioButton rbTicket1bit;
        private System.Windows.Forms.RadioButton rbTicket4bit;
        private System.Windows.Forms.RadioButton rbTicket8bit;
        private System.Windows.Forms.Panel pnTicketDpi;
        private System.Windows.Forms.RadioButton rbTicket100dpi;
        private System.Windows.Forms.RadioButton rbTicket200dpi;
        private System.Windows.Forms.CheckBox cbTicketEnable;
        private System.Windows.Forms.GroupBox gbGenSettings;
        private System.Windows.Forms.Label lblGenRes;
        private System.Windows.Forms.Panel pnGenFacing;
        private System.Windows.Forms.RadioButton rbGenBoth;
        private System.Windows.Forms.RadioButton rbGenFace;
        private System.Windows.Forms.Label lblGenFacing;
        private System.Windows.Forms.Label lblGenSize;
        private System.Windows.Forms.Panel pnGenSize;
        private System.Windows.Forms.RadioButton rbGenFull;
        private System.Windows.Forms.RadioButton rbGenOpt;
        private System.Windows.Forms.Label lblGenGray;
        private System.Windows.Forms.Panel pnGenGray;
        private System.Windows.Forms.RadioButton rbGen1bit;
        private System.Windows.Forms.RadioButton rbGen4bit;
        private System.Windows.Forms.RadioButton rbGen8bit;
        private System.Windows.Forms.Panel pnGenDpi;
        private System.Windows.Forms.RadioButton rbGen100dpi;
        private System.Windows.Forms.RadioButton rbGen200dpi;
        private System.Windows.Forms.CheckBox cbGenEnable;
        private System.Windows.Forms.GroupBox gbSlip;
        private System.Windows.Forms.CheckBox cbDepSlip;

        /// <summary>
        /// Designer component container; Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases components only on an explicit Dispose, where disposing is true, and then lets
        /// the base Form dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, nests the radio rows in panels and group boxes, and wires eight
        /// handlers: the Save and Cancel clicks, the Face and Orient clicks, and CheckedChanged on
        /// the four Enabled boxes. Layout is suspended while controls are added and resumed at the
        /// end, so the form lays out once. No radio button starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.rbStranger = new System.Windows.Forms.RadioButton();
            this.rbMixed = new System.Windows.Forms.RadioButton();
            this.rbSort = new System.Windows.Forms.RadioButton();
            this.gbMode = new System.Windows.Forms.GroupBox();
            this.cbOrient = new System.Windows.Forms.CheckBox();
            this.cbFace = new System.Windows.Forms.CheckBox();
            this.gbSpeed = new System.Windows.Forms.GroupBox();
            this.rbSpeed1600 = new System.Windows.Forms.RadioButton();
            this.rbSpeed1200 = new System.Windows.Forms.RadioButton();
            this.rbSpeed1000 = new System.Windows.Forms.RadioButton();
            this.rbSpeed800 = new System.Windows.Forms.RadioButton();
            this.rbSpeed600 = new System.Windows.Forms.RadioButton();
            this.gbAutoStart = new System.Windows.Forms.GroupBox();
            this.rbAutoOff = new System.Windows.Forms.RadioButton();
            this.rbAutoOn = new System.Windows.Forms.RadioButton();
            this.gbCurrency = new System.Windows.Forms.GroupBox();
            this.rbJod = new System.Windows.Forms.RadioButton();
            this.rbGbp = new System.Windows.Forms.RadioButton();
            this.rbCad = new System.Windows.Forms.RadioButton();
            this.rbTry = new System.Windows.Forms.RadioButton();
            this.rbEur = new System.Windows.Forms.RadioButton();
            this.rbUsd = new System.Windows.Forms.RadioButton();
            this.gbNotesSettings = new System.Windows.Forms.GroupBox();
            this.rbNote200dpi = new System.Windows.Forms.RadioButton();
            this.rbNote100dpi = new System.Windows.Forms.RadioButton();
            this.rbNote8bit = new System.Windows.Forms.RadioButton();
            this.rbNote4bit = new System.Windows.Forms.RadioButton();
            this.rbNote1bit = new System.Windows.Forms.RadioButton();
            this.gbBatchRecon = new System.Windows.Forms.GroupBox();
            this.rbReconOff = new System.Windows.Forms.RadioButton();
            this.rbReconOn = new System.Windows.Forms.RadioButton();
            this.cbNoteEnable = new System.Windows.Forms.CheckBox();
            this.pnNoteDpi = new System.Windows.Forms.Panel();
            this.pnNoteGray = new System.Windows.Forms.Panel();
            this.lblNoteGray = new System.Windows.Forms.Label();
            this.pnNoteSize = new System.Windows.Forms.Panel();
            this.lblNoteSize = new System.Windows.Forms.Label();
            this.rbNoteOpt = new System.Windows.Forms.RadioButton();
            this.rbNoteFull = new System.Windows.Forms.RadioButton();
            this.lblNoteFacing = new System.Windows.Forms.Label();
            this.pnNoteFacing = new System.Windows.Forms.Panel();
            this.rbNoteFace = new System.Windows.Forms.RadioButton();
            this.rbNoteBoth = new System.Windows.Forms.RadioButton();
            this.lblNoteRes = new System.Windows.Forms.Label();
            this.gbCheckSettings = new System.Windows.Forms.GroupBox();
            this.cbCheckEnable = new System.Windows.Forms.CheckBox();
            this.lblCheckRes = new System.Windows.Forms.Label();
            this.lblCheckSize = new System.Windows.Forms.Label();
            this.lblCheckFacing = new System.Windows.Forms.Label();
            this.lblCheckGray = new System.Windows.Forms.Label();
            this.pnCheckDpi = new System.Windows.Forms.Panel();
            this.rbCheck100dpi = new System.Windows.Forms.RadioButton();
            this.rbCheck200dpi = new System.Windows.Forms.RadioButton();
            this.rbCheckFull = new System.Windows.Forms.RadioButton();
            this.pnCheckSize = new System.Windows.Forms.Panel();
            this.rbCheckOpt = new System.Windows.Forms.RadioButton();
            this.rbCheckBoth = new System.Windows.Forms.RadioButton();
            this.rbCheckFace = new System.Windows.Forms.RadioButton();
            this.pnCheckFacing = new System.Windows.Forms.Panel();
            this.rbCheck1bit = new System.Windows.Forms.RadioButton();
            this.pnCheckGray = new System.Windows.Forms.Panel();
            this.rbCheck4bit = new System.Windows.Forms.RadioButton();
            this.rbCheck8bit = new System.Windows.Forms.RadioButton();
            this.gbTicketSettings = new System.Windows.Forms.GroupBox();
            this.lblTicketRes = new System.Windows.Forms.Label();
            this.pnTicketFacing = new System.Windows.Forms.Panel();
            this.rbTicketBoth = new System.Windows.Forms.RadioButton();
            this.rbTicketFace = new System.Windows.Forms.RadioButton();
            this.lblTicketFacing = new System.Windows.Forms.Label();
            this.lblTicketSize = new System.Windows.Forms.Label();
            this.pnTicketSize = new System.Windows.Forms.Panel();
            this.rbTicketFull = new System.Windows.Forms.RadioButton();
            this.rbTicketOpt = new System.Windows.Forms.RadioButton();
            this.lblTicketGray = new System.Windows.Forms.Label();
            this.pnTicketGray = new System.Windows.Forms.Panel();
            this.rbTicket1bit = new System.Windows.Forms.RadioButton();
            this.rbTicket4bit = new System.Windows.Forms.RadioButton();
            this.rbTicket8bit = new System.Windows.Forms.RadioButton();
            this.pnTicketDpi = new System.Windows.Forms.Panel();
            this.rbTicket100dpi = new System.Windows.Forms.RadioButton();
            this.rbTicket200dpi = new System.Windows.Forms.RadioButton();
            this.cbTicketEnable = new System.Windows.Forms.CheckBox();
            this.gbGenSettings = new System.Windows.Forms.GroupBox();
            this.lblGenRes = new System.Windows.Forms.Label();
            this.pnGenFacing = new System.Windows.Forms.Panel();
            this.rbGenBoth = new System.Windows.Forms.RadioButton();
            this.rbGenFace = new System.Windows.Forms.RadioButton();
            this.lblGenFacing = new System.Windows.Forms.Label();
            this.lblGenSize = new System.Windows.Forms.Label();
            this.pnGenSize = new System.Windows.Forms.Panel();
            this.rbGenFull = new System.Windows.Forms.RadioButton();
            this.rbGenOpt = new System.Windows.Forms.RadioButton();
            this.lblGenGray = new System.Windows.Forms.Label();
            this.pnGenGray = new System.Windows.Forms.Panel();
            this.rbGen1bit = new System.Windows.Forms.RadioButton();
            this.rbGen4bit = new System.Windows.Forms.RadioButton();
            this.rbGen8bit = new System.Windows.Forms.RadioButton();
            this.pnGenDpi = new System.Windows.Forms.Panel();
            this.rbGen100dpi = new System.Windows.Forms.RadioButton();
            this.rbGen200dpi = new System.Windows.Forms.RadioButton();
            this.cbGenEnable = new System.Windows.Forms.CheckBox();
            this.gbSlip = new System.Windows.Forms.GroupBox();
            this.cbDepSlip = new System.Windows.Forms.CheckBox();
            this.gbMode.SuspendLayout();
            this.gbSpeed.SuspendLayout();
            this.gbAutoStart.SuspendLayout();
            this.gbCurrency.SuspendLayout();
            this.gbNotesSettings.SuspendLayout();
            this.gbBatchRecon.SuspendLayout();
            this.pnNoteDpi.SuspendLayout();
            this.pnNoteGray.SuspendLayout();
            this.pnNoteSize.SuspendLayout();
            this.pnNoteFacing.SuspendLayout();
            this.gbCheckSettings.SuspendLayout();
            this.pnCheckDpi.SuspendLayout();
            this.pnCheckSize.SuspendLayout();
            this.pnCheckFacing.SuspendLayout();
            this.pnCheckGray.SuspendLayout();
            this.gbTicketSettings.SuspendLayout();
            this.pnTicketFacing.SuspendLayout();
            this.pnTicketSize.SuspendLayout();
            this.pnTicketGray.SuspendLayout();
            this.pnTicketDpi.SuspendLayout();
            this.gbGenSettings.SuspendLayout();
            this.pnGenFacing.SuspendLayout();
            this.pnGenSize.SuspendLayout();
            this.pnGenGray.SuspendLayout();
            this.pnGenDpi.SuspendLayout();
            this.gbSlip.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(239, 541);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(321, 541);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // rbStranger
            // 
            this.rbStranger.AutoSize = true;
            this.rbStranger.Location = new System.Drawing.Point(45, 15);
            this.rbStranger.Name = "rbStranger";
            this.rbStranger.Size = new System.Drawing.Size(65, 17);
            this.rbStranger.TabIndex = 3;
            this.rbStranger.TabStop = true;
            this.rbStranger.Text = "Stranger";
            this.rbStranger.UseVisualStyleBackColor = true;
            // 
            // rbMixed
            // 
            this.rbMixed.AutoSize = true;
            this.rbMixed.Location = new System.Drawing.Point(140, 15);
            this.rbMixed.Name = "rbMixed";
            this.rbMixed.Size = new System.Drawing.Size(53, 17);
            this.rbMixed.TabIndex = 4;
            this.rbMixed.TabStop = true;
            this.rbMixed.Text = "Mixed";
            this.rbMixed.UseVisualStyleBackColor = true;
            // 
            // rbSort
            // 
            this.rbSort.AutoSize = true;
            this.rbSort.Location = new System.Drawing.Point(211, 15);
            this.rbSort.Name = "rbSort";
            this.rbSort.Size = new System.Drawing.Size(44, 17);
            this.rbSort.TabIndex = 5;
            this.rbSort.TabStop = true;
            this.rbSort.Text = "Sort";
            this.rbSort.UseVisualStyleBackColor = true;
            // 
            // gbMode
            // 
            this.gbMode.Controls.Add(this.cbOrient);
            this.gbMode.Controls.Add(this.cbFace);
            this.gbMode.Controls.Add(this.rbStranger);
            this.gbMode.Controls.Add(this.rbMixed);
            this.gbMode.Controls.Add(this.rbSort);
            this.gbMode.Location = new System.Drawing.Point(325, 401);
            this.gbMode.Name = "gbMode";
            this.gbMode.Size = new System.Drawing.Size(300, 60);
            this.gbMode.TabIndex = 7;
            this.gbMode.TabStop = false;
            this.gbMode.Text = "Mode";
            // 
            // cbOrient
            // 
            this.cbOrient.AutoSize = true;
            this.cbOrient.Location = new System.Drawing.Point(160, 35);
            this.cbOrient.Name = "cbOrient";
            this.cbOrient.Size = new System.Drawing.Size(54, 17);
            this.cbOrient.TabIndex = 8;
            this.cbOrient.Text = "Orient";
            this.cbOrient.UseVisualStyleBackColor = true;
            this.cbOrient.Click += new System.EventHandler(this.cbOrient_Click);
            // 
            // cbFace
            // 
            this.cbFace.AutoSize = true;
            this.cbFace.Location = new System.Drawing.Point(87, 35);
            this.cbFace.Name = "cbFace";
            this.cbFace.Size = new System.Drawing.Size(50, 17);
            this.cbFace.TabIndex = 7;
            this.cbFace.Text = "Face";
            this.cbFace.UseVisualStyleBackColor = true;
            this.cbFace.Click += new System.EventHandler(this.cbFace_Click);
            // 
            // gbSpeed
            // 
            this.gbSpeed.Controls.Add(this.rbSpeed1600);
            this.gbSpeed.Controls.Add(this.rbSpeed1200);
            this.gbSpeed.Controls.Add(this.rbSpeed1000);
            this.gbSpeed.Controls.Add(this.rbSpeed800);
            this.gbSpeed.Controls.Add(this.rbSpeed600);
            this.gbSpeed.Location = new System.Drawing.Point(12, 447);
            this.gbSpeed.Name = "gbSpeed";
            this.gbSpeed.Size = new System.Drawing.Size(300, 40);
            this.gbSpeed.TabIndex = 9;
            this.gbSpeed.TabStop = false;
            this.gbSpeed.Text = "Speed (BPM)";
            // 
            // rbSpeed1600
            // 
            this.rbSpeed1600.AutoSize = true;
            this.rbSpeed1600.Location = new System.Drawing.Point(240, 17);
            this.rbSpeed1600.Name = "rbSpeed1600";
            this.rbSpeed1600.Size = new System.Drawing.Size(49, 17);
            this.rbSpeed1600.TabIndex = 4;
            this.rbSpeed1600.TabStop = true;
            this.rbSpeed1600.Text = "1600";
            this.rbSpeed1600.UseVisualStyleBackColor = true;
            // 
            // rbSpeed1200
            // 
            this.rbSpeed1200.AutoSize = true;
            this.rbSpeed1200.Location = new System.Drawing.Point(180, 17);
            this.rbSpeed1200.Name = "rbSpeed1200";
            this.rbSpeed1200.Size = new System.Drawing.Size(49, 17);
            this.rbSpeed1200.TabIndex = 3;
            this.rbSpeed1200.TabStop = true;
            this.rbSpeed1200.Text = "1200";
            this.rbSpeed1200.UseVisualStyleBackColor = true;
            // 
            // rbSpeed1000
            // 
            this.rbSpeed1000.AutoSize = true;
            this.rbSpeed1000.Location = new System.Drawing.Point(120, 17);
            this.rbSpeed1000.Name = "rbSpeed1000";
            this.rbSpeed1000.Size = new System.Drawing.Size(49, 17);
            this.rbSpeed1000.TabIndex = 2;
            this.rbSpeed1000.TabStop = true;
            this.rbSpeed1000.Text = "1000";
            this.rbSpeed1000.UseVisualStyleBackColor = true;
            // 
            // rbSpeed800
            // 
            this.rbSpeed800.AutoSize = true;
            this.rbSpeed800.Location = new System.Drawing.Point(65, 17);
            this.rbSpeed800.Name = "rbSpeed800";
            this.rbSpeed800.Size = new System.Drawing.Size(43, 17);
            this.rbSpeed800.TabIndex = 1;
            this.rbSpeed800.TabStop = true;
            this.rbSpeed800.Text = "800";
            this.rbSpeed800.UseVisualStyleBackColor = true;
            // 
            // rbSpeed600
            // 
            this.rbSpeed600.AutoSize = true;
            this.rbSpeed600.Location = new System.Drawing.Point(10, 17);
            this.rbSpeed600.Name = "rbSpeed600";
            this.rbSpeed600.Size = new System.Drawing.Size(43, 17);
            this.rbSpeed600.TabIndex = 0;
            this.rbSpeed600.TabStop = true;
            this.rbSpeed600.Text = "600";
            this.rbSpeed600.UseVisualStyleBackColor = true;
            // 
            // gbAutoStart
            // 
            this.gbAutoStart.Controls.Add(this.rbAutoOff);
            this.gbAutoStart.Controls.Add(this.rbAutoOn);
            this.gbAutoStart.Location = new System.Drawing.Point(12, 401);
            this.gbAutoStart.Name = "gbAutoStart";
            this.gbAutoStart.Size = new System.Drawing.Size(300, 40);
            this.gbAutoStart.TabIndex = 10;
            this.gbAutoStart.TabStop = false;
            this.gbAutoStart.Text = "Auto Start";
            // 
            // rbAutoOff
            // 
            this.rbAutoOff.AutoSize = true;
            this.rbAutoOff.Location = new System.Drawing.Point(160, 15);
            this.rbAutoOff.Name = "rbAutoOff";
            this.rbAutoOff.Size = new System.Drawing.Size(39, 17);
            this.rbAutoOff.TabIndex = 1;
            this.rbAutoOff.TabStop = true;
            this.rbAutoOff.Text = "Off";
            this.rbAutoOff.UseVisualStyleBackColor = true;
            // 
            // rbAutoOn
            // 
            this.rbAutoOn.AutoSize = true;
            this.rbAutoOn.Location = new System.Drawing.Point(82, 15);
            this.rbAutoOn.Name = "rbAutoOn";
            this.rbAutoOn.Size = new System.Drawing.Size(39, 17);
            this.rbAutoOn.TabIndex = 0;
            this.rbAutoOn.TabStop = true;
            this.rbAutoOn.Text = "On";
            this.rbAutoOn.UseVisualStyleBackColor = true;
            // 
            // gbCurrency
            // 
            this.gbCurrency.Controls.Add(this.rbJod);
            this.gbCurrency.Controls.Add(this.rbGbp);
            this.gbCurrency.Controls.Add(this.rbCad);
            this.gbCurrency.Controls.Add(this.rbTry);
            this.gbCurrency.Controls.Add(this.rbEur);
            this.gbCurrency.Controls.Add(this.rbUsd);
            this.gbCurrency.Location = new System.Drawing.Point(325, 473);
            this.gbCurrency.Name = "gbCurrency";
            this.gbCurrency.Size = new System.Drawing.Size(300, 60);
            this.gbCurrency.TabIndex = 11;
            this.gbCurrency.TabStop = false;
            this.gbCurrency.Text = "Currency Type";
            // 
            // rbJod
            // 
            this.rbJod.AutoSize = true;
            this.rbJod.Location = new System.Drawing.Point(190, 35);
            this.rbJod.Name = "rbJod";
            this.rbJod.Size = new System.Drawing.Size(46, 17);
            this.rbJod.TabIndex = 5;
            this.rbJod.TabStop = true;
            this.rbJod.Text = "JOD";
            this.rbJod.UseVisualStyleBackColor = true;
            // 
            // rbGbp
            // 
            this.rbGbp.AutoSize = true;
            this.rbGbp.Location = new System.Drawing.Point(117, 35);
            this.rbGbp.Name = "rbGbp";
            this.rbGbp.Size = new System.Drawing.Size(47, 17);
            this.rbGbp.TabIndex = 4;
            this.rbGbp.TabStop = true;
            this.rbGbp.Text = "GBP";
            this.rbGbp.UseVisualStyleBackColor = true;
            // 
            // rbCad
            // 
            this.rbCad.AutoSize = true;
            this.rbCad.Location = new System.Drawing.Point(45, 35);
            this.rbCad.Name = "rbCad";
            this.rbCad.Size = new System.Drawing.Size(47, 17);
            this.rbCad.TabIndex = 3;
            this.rbCad.TabStop = true;
            this.rbCad.Text = "CAD";
            this.rbCad.UseVisualStyleBackColor = true;
            // 
            // rbTry
            // 
            this.rbTry.AutoSize = true;
            this.rbTry.Location = new System.Drawing.Point(190, 15);
            this.rbTry.Name = "rbTry";
            this.rbTry.Size = new System.Drawing.Size(47, 17);
            this.rbTry.TabIndex = 2;
            this.rbTry.TabStop = true;
            this.rbTry.Text = "TRY";
            this.rbTry.UseVisualStyleBackColor = true;
            // 
            // rbEur
            // 
            this.rbEur.AutoSize = true;
            this.rbEur.Location = new System.Drawing.Point(117, 15);
            this.rbEur.Name = "rbEur";
            this.rbEur.Size = new System.Drawing.Size(48, 17);
            this.rbEur.TabIndex = 1;
            this.rbEur.TabStop = true;
            this.rbEur.Text = "EUR";
            this.rbEur.UseVisualStyleBackColor = true;
            // 
            // rbUsd
            // 
            this.rbUsd.AutoSize = true;
            this.rbUsd.Location = new System.Drawing.Point(45, 15);
            this.rbUsd.Name = "rbUsd";
            this.rbUsd.Size = new System.Drawing.Size(48, 17);
            this.rbUsd.TabIndex = 0;
            this.rbUsd.TabStop = true;
            this.rbUsd.Text = "USD";
            this.rbUsd.UseVisualStyleBackColor = true;
            // 
            // gbNotesSettings
            // 
            this.gbNotesSettings.Controls.Add(this.lblNoteRes);
            this.gbNotesSettings.Controls.Add(this.pnNoteFacing);
            this.gbNotesSettings.Controls.Add(this.lblNoteFacing);
            this.gbNotesSettings.Controls.Add(this.lblNoteSize);
            this.gbNotesSettings.Controls.Add(this.pnNoteSize);
            this.gbNotesSettings.Controls.Add(this.lblNoteGray);
            this.gbNotesSettings.Controls.Add(this.pnNoteGray);
            this.gbNotesSettings.Controls.Add(this.pnNoteDpi);
            this.gbNotesSettings.Controls.Add(this.cbNoteEnable);
            this.gbNotesSettings.Location = new System.Drawing.Point(12, 12);
            this.gbNotesSettings.Name = "gbNotesSettings";
            this.gbNotesSettings.Size = new System.Drawing.Size(300, 185);
            this.gbNotesSettings.TabIndex = 12;
            this.gbNotesSettings.TabStop = false;
            this.gbNotesSettings.Text = "Note Settings";
            // 
            // rbNote200dpi
            // 
            this.rbNote200dpi.AutoSize = true;
            this.rbNote200dpi.Location = new System.Drawing.Point(90, 7);
            this.rbNote200dpi.Name = "rbNote200dpi";
            this.rbNote200dpi.Size = new System.Drawing.Size(64, 17);
            this.rbNote200dpi.TabIndex = 1;
            this.rbNote200dpi.TabStop = true;
            this.rbNote200dpi.Text = "200 DPI";
            this.rbNote200dpi.UseVisualStyleBackColor = true;
            // 
            // rbNote100dpi
            // 
            this.rbNote100dpi.AutoSize = true;
            this.rbNote100dpi.Location = new System.Drawing.Point(10, 7);
            this.rbNote100dpi.Name = "rbNote100dpi";
            this.rbNote100dpi.Size = new System.Drawing.Size(64, 17);
            this.rbNote100dpi.TabIndex = 0;
            this.rbNote100dpi.TabStop = true;
            this.rbNote100dpi.Text = "100 DPI";
            this.rbNote100dpi.UseVisualStyleBackColor = true;
            // 
            // rbNote8bit
            // 
            this.rbNote8bit.AutoSize = true;
            this.rbNote8bit.Location = new System.Drawing.Point(125, 7);
            this.rbNote8bit.Name = "rbNote8bit";
            this.rbNote8bit.Size = new System.Drawing.Size(43, 17);
            this.rbNote8bit.TabIndex = 2;
            this.rbNote8bit.TabStop = true;
            this.rbNote8bit.Text = "256";
            this.rbNote8bit.UseVisualStyleBackColor = true;
            // 
            // rbNote4bit
            // 
            this.rbNote4bit.AutoSize = true;
            this.rbNote4bit.Location = new System.Drawing.Point(66, 7);
            this.rbNote4bit.Name = "rbNote4bit";
            this.rbNote4bit.Size = new System.Drawing.Size(37, 17);
            this.rbNote4bit.TabIndex = 1;
            this.rbNote4bit.TabStop = true;
            this.rbNote4bit.Text = "16";
            this.rbNote4bit.UseVisualStyleBackColor = true;
            // 
            // rbNote1bit
            // 
            this.rbNote1bit.AutoSize = true;
            this.rbNote1bit.Location = new System.Drawing.Point(13, 7);
            this.rbNote1bit.Name = "rbNote1bit";
            this.rbNote1bit.Size = new System.Drawing.Size(31, 17);
            this.rbNote1bit.TabIndex = 0;
            this.rbNote1bit.TabStop = true;
            this.rbNote1bit.Text = "2";
            this.rbNote1bit.UseVisualStyleBackColor = true;
            // 
            // gbBatchRecon
            // 
            this.gbBatchRecon.Controls.Add(this.rbReconOff);
            this.gbBatchRecon.Controls.Add(this.rbReconOn);
            this.gbBatchRecon.Location = new System.Drawing.Point(12, 493);
            this.gbBatchRecon.Name = "gbBatchRecon";
            this.gbBatchRecon.Size = new System.Drawing.Size(145, 40);
            this.gbBatchRecon.TabIndex = 15;
            this.gbBatchRecon.TabStop = false;
            this.gbBatchRecon.Text = "Batch Reconciliation";
            // 
            // rbReconOff
            // 
            this.rbReconOff.AutoSize = true;
            this.rbReconOff.Location = new System.Drawing.Point(70, 15);
            this.rbReconOff.Name = "rbReconOff";
            this.rbReconOff.Size = new System.Drawing.Size(39, 17);
            this.rbReconOff.TabIndex = 1;
            this.rbReconOff.TabStop = true;
            this.rbReconOff.Text = "Off";
            this.rbReconOff.UseVisualStyleBackColor = true;
            // 
            // rbReconOn
            // 
            this.rbReconOn.AutoSize = true;
            this.rbReconOn.Location = new System.Drawing.Point(10, 15);
            this.rbReconOn.Name = "rbReconOn";
            this.rbReconOn.Size = new System.Drawing.Size(39, 17);
            this.rbReconOn.TabIndex = 0;
            this.rbReconOn.TabStop = true;
            this.rbReconOn.Text = "On";
            this.rbReconOn.UseVisualStyleBackColor = true;
            // 
            // cbNoteEnable
            // 
            this.cbNoteEnable.AutoSize = true;
            this.cbNoteEnable.Location = new System.Drawing.Point(7, 20);
            this.cbNoteEnable.Name = "cbNoteEnable";
            this.cbNoteEnable.Size = new System.Drawing.Size(65, 17);
            this.cbNoteEnable.TabIndex = 3;
            this.cbNoteEnable.Text = "Enabled";
            this.cbNoteEnable.UseVisualStyleBackColor = true;
            this.cbNoteEnable.CheckedChanged += new System.EventHandler(this.cbNoteEnable_CheckedChanged);
            // 
            // pnNoteDpi
            // 
            this.pnNoteDpi.Controls.Add(this.rbNote100dpi);
            this.pnNoteDpi.Controls.Add(this.rbNote200dpi);
            this.pnNoteDpi.Location = new System.Drawing.Point(80, 41);
            this.pnNoteDpi.Name = "pnNoteDpi";
            this.pnNoteDpi.Size = new System.Drawing.Size(180, 30);
            this.pnNoteDpi.TabIndex = 4;
            // 
            // pnNoteGray
            // 
            this.pnNoteGray.Controls.Add(this.rbNote1bit);
            this.pnNoteGray.Controls.Add(this.rbNote4bit);
            this.pnNoteGray.Controls.Add(this.rbNote8bit);
            this.pnNoteGray.Location = new System.Drawing.Point(80, 146);
            this.pnNoteGray.Name = "pnNoteGray";
            this.pnNoteGray.Size = new System.Drawing.Size(180, 30);
            this.pnNoteGray.TabIndex = 5;
            // 
            // lblNoteGray
            // 
            this.lblNoteGray.AutoSize = true;
            this.lblNoteGray.Location = new System.Drawing.Point(6, 155);
            this.lblNoteGray.Name = "lblNoteGray";
            this.lblNoteGray.Size = new System.Drawing.Size(54, 13);
            this.lblNoteGray.TabIndex = 6;
            this.lblNoteGray.Text = "Grayscale";
            // 
            // pnNoteSize
            // 
            this.pnNoteSize.Controls.Add(this.rbNoteFull);
            this.pnNoteSize.Controls.Add(this.rbNoteOpt);
            this.pnNoteSize.Location = new System.Drawing.Point(80, 76);
            this.pnNoteSize.Name = "pnNoteSize";
            this.pnNoteSize.Size = new System.Drawing.Size(180, 30);
            this.pnNoteSize.TabIndex = 7;
            // 
            // lblNoteSize
            // 
            this.lblNoteSize.AutoSize = true;
            this.lblNoteSize.Location = new System.Drawing.Point(6, 85);
            this.lblNoteSize.Name = "lblNoteSize";
            this.lblNoteSize.Size = new System.Drawing.Size(59, 13);
            this.lblNoteSize.TabIndex = 8;
            this.lblNoteSize.Text = "Image Size";
            // 
            // rbNoteOpt
            // 
            this.rbNoteOpt.AutoSize = true;
            this.rbNoteOpt.Location = new System.Drawing.Point(10, 7);
            this.rbNoteOpt.Name = "rbNoteOpt";
            this.rbNoteOpt.Size = new System.Drawing.Size(47, 17);
            this.rbNoteOpt.TabIndex = 0;
            this.rbNoteOpt.TabStop = true;
            this.rbNoteOpt.Text = "OPT";
            this.rbNoteOpt.UseVisualStyleBackColor = true;
            // 
            // rbNoteFull
            // 
            this.rbNoteFull.AutoSize = true;
            this.rbNoteFull.Location = new System.Drawing.Point(90, 7);
            this.rbNoteFull.Name = "rbNoteFull";
            this.rbNoteFull.Size = new System.Drawing.Size(41, 17);
            this.rbNoteFull.TabIndex = 1;
            this.rbNoteFull.TabStop = true;
            this.rbNoteFull.Text = "Full";
            this.rbNoteFull.UseVisualStyleBackColor = true;
            // 
            // lblNoteFacing
            // 
            this.lblNoteFacing.AutoSize = true;
            this.lblNoteFacing.Location = new System.Drawing.Point(6, 120);
            this.lblNoteFacing.Name = "lblNoteFacing";
            this.lblNoteFacing.Size = new System.Drawing.Size(65, 13);
            this.lblNoteFacing.TabIndex = 9;
            this.lblNoteFacing.Text = "Image Sides";
            // 
            // pnNoteFacing
            // 
            this.pnNoteFacing.Controls.Add(this.rbNoteBoth);
            this.pnNoteFacing.Controls.Add(this.rbNoteFace);
            this.pnNoteFacing.Location = new System.Drawing.Point(80, 111);
            this.pnNoteFacing.Name = "pnNoteFacing";
            this.pnNoteFacing.Size = new System.Drawing.Size(180, 30);
            this.pnNoteFacing.TabIndex = 10;
            // 
            // rbNoteFace
            // 
            this.rbNoteFace.AutoSize = true;
            this.rbNoteFace.Location = new System.Drawing.Point(10, 7);
            this.rbNoteFace.Name = "rbNoteFace";
            this.rbNoteFace.Size = new System.Drawing.Size(71, 17);
            this.rbNoteFace.TabIndex = 0;
            this.rbNoteFace.TabStop = true;
            this.rbNoteFace.Text = "Face only";
            this.rbNoteFace.UseVisualStyleBackColor = true;
            // 
            // rbNoteBoth
            // 
            this.rbNoteBoth.AutoSize = true;
            this.rbNoteBoth.Location = new System.Drawing.Point(105, 7);
            this.rbNoteBoth.Name = "rbNoteBoth";
            this.rbNoteBoth.Size = new System.Drawing.Size(47, 17);
            this.rbNoteBoth.TabIndex = 1;
            this.rbNoteBoth.TabStop = true;
            this.rbNoteBoth.Text = "Both";
            this.rbNoteBoth.UseVisualStyleBackColor = true;
            // 
            // lblNoteRes
            // 
            this.lblNoteRes.AutoSize = true;
            this.lblNoteRes.Location = new System.Drawing.Point(6, 50);
            this.lblNoteRes.Name = "lblNoteRes";
            this.lblNoteRes.Size = new System.Drawing.Size(57, 13);
            this.lblNoteRes.TabIndex = 11;
            this.lblNoteRes.Text = "Resolution";
            // 
            // gbCheckSettings
            // 
            this.gbCheckSettings.Controls.Add(this.pnCheckGray);
            this.gbCheckSettings.Controls.Add(this.pnCheckFacing);
            this.gbCheckSettings.Controls.Add(this.pnCheckSize);
            this.gbCheckSettings.Controls.Add(this.pnCheckDpi);
            this.gbCheckSettings.Controls.Add(this.lblCheckGray);
            this.gbCheckSettings.Controls.Add(this.lblCheckFacing);
            this.gbCheckSettings.Controls.Add(this.lblCheckSize);
            this.gbCheckSettings.Controls.Add(this.lblCheckRes);
            this.gbCheckSettings.Controls.Add(this.cbCheckEnable);
            this.gbCheckSettings.Location = new System.Drawing.Point(325, 12);
            this.gbCheckSettings.Name = "gbCheckSettings";
            this.gbCheckSettings.Size = new System.Drawing.Size(300, 185);
            this.gbCheckSettings.TabIndex = 16;
            this.gbCheckSettings.TabStop = false;
            this.gbCheckSettings.Text = "Check Settings";
            // 
            // cbCheckEnable
            // 
            this.cbCheckEnable.AutoSize = true;
            this.cbCheckEnable.Location = new System.Drawing.Point(7, 20);
            this.cbCheckEnable.Name = "cbCheckEnable";
            this.cbCheckEnable.Size = new System.Drawing.Size(65, 17);
            this.cbCheckEnable.TabIndex = 0;
            this.cbCheckEnable.Text = "Enabled";
            this.cbCheckEnable.UseVisualStyleBackColor = true;
            this.cbCheckEnable.CheckedChanged += new System.EventHandler(this.cbCheckEnable_CheckedChanged);
            // 
            // lblCheckRes
            // 
            this.lblCheckRes.AutoSize = true;
            this.lblCheckRes.Location = new System.Drawing.Point(6, 50);
            this.lblCheckRes.Name = "lblCheckRes";
            this.lblCheckRes.Size = new System.Drawing.Size(57, 13);
            this.lblCheckRes.TabIndex = 1;
            this.lblCheckRes.Text = "Resolution";
            // 
            // lblCheckSize
            // 
            this.lblCheckSize.AutoSize = true;
            this.lblCheckSize.Location = new System.Drawing.Point(6, 85);
            this.lblCheckSize.Name = "lblCheckSize";
            this.lblCheckSize.Size = new System.Drawing.Size(59, 13);
            this.lblCheckSize.TabIndex = 2;
            this.lblCheckSize.Text = "Image Size";
            // 
            // lblCheckFacing
            // 
            this.lblCheckFacing.AutoSize = true;
            this.lblCheckFacing.Location = new System.Drawing.Point(6, 120);
            this.lblCheckFacing.Name = "lblCheckFacing";
            this.lblCheckFacing.Size = new System.Drawing.Size(65, 13);
            this.lblCheckFacing.TabIndex = 3;
            this.lblCheckFacing.Text = "Image Sides";
            // 
            // lblCheckGray
            // 
            this.lblCheckGray.AutoSize = true;
            this.lblCheckGray.Location = new System.Drawing.Point(6, 155);
            this.lblCheckGray.Name = "lblCheckGray";
            this.lblCheckGray.Size = new System.Drawing.Size(54, 13);
            this.lblCheckGray.TabIndex = 4;
            this.lblCheckGray.Text = "Grayscale";
            // 
            // pnCheckDpi
            // 
            this.pnCheckDpi.Controls.Add(this.rbCheck100dpi);
            this.pnCheckDpi.Controls.Add(this.rbCheck200dpi);
            this.pnCheckDpi.Location = new System.Drawing.Point(80, 41);
            this.pnCheckDpi.Name = "pnCheckDpi";
            this.pnCheckDpi.Size = new System.Drawing.Size(180, 30);
            this.pnCheckDpi.TabIndex = 5;
            // 
            // rbCheck100dpi
            // 
            this.rbCheck100dpi.AutoSize = true;
            this.rbCheck100dpi.Location = new System.Drawing.Point(10, 7);
            this.rbCheck100dpi.Name = "rbCheck100dpi";
            this.rbCheck100dpi.Size = new System.Drawing.Size(64, 17);
            this.rbCheck100dpi.TabIndex = 2;
            this.rbCheck100dpi.TabStop = true;
            this.rbCheck100dpi.Text = "100 DPI";
            this.rbCheck100dpi.UseVisualStyleBackColor = true;
            // 
            // rbCheck200dpi
            // 
            this.rbCheck200dpi.AutoSize = true;
            this.rbCheck200dpi.Location = new System.Drawing.Point(90, 7);
            this.rbCheck200dpi.Name = "rbCheck200dpi";
            this.rbCheck200dpi.Size = new System.Drawing.Size(64, 17);
            this.rbCheck200dpi.TabIndex = 3;
            this.rbCheck200dpi.TabStop = true;
            this.rbCheck200dpi.Text = "200 DPI";
            this.rbCheck200dpi.UseVisualStyleBackColor = true;
            // 
            // rbCheckFull
            // 
            this.rbCheckFull.AutoSize = true;
            this.rbCheckFull.Location = new System.Drawing.Point(90, 7);
            this.rbCheckFull.Name = "rbCheckFull";
            this.rbCheckFull.Size = new System.Drawing.Size(41, 17);
            this.rbCheckFull.TabIndex = 1;
            this.rbCheckFull.TabStop = true;
            this.rbCheckFull.Text = "Full";
            this.rbCheckFull.UseVisualStyleBackColor = true;
            // 
            // pnCheckSize
            // 
            this.pnCheckSize.Controls.Add(this.rbCheckFull);
            this.pnCheckSize.Controls.Add(this.rbCheckOpt);
            this.pnCheckSize.Location = new System.Drawing.Point(80, 76);
            this.pnCheckSize.Name = "pnCheckSize";
            this.pnCheckSize.Size = new System.Drawing.Size(180, 30);
            this.pnCheckSize.TabIndex = 8;
            // 
            // rbCheckOpt
            // 
            this.rbCheckOpt.AutoSize = true;
            this.rbCheckOpt.Location = new System.Drawing.Point(10, 7);
            this.rbCheckOpt.Name = "rbCheckOpt";
            this.rbCheckOpt.Size = new System.Drawing.Size(47, 17);
            this.rbCheckOpt.TabIndex = 0;
            this.rbCheckOpt.TabStop = true;
            this.rbCheckOpt.Text = "OPT";
            this.rbCheckOpt.UseVisualStyleBackColor = true;
            // 
            // rbCheckBoth
            // 
            this.rbCheckBoth.AutoSize = true;
            this.rbCheckBoth.Location = new System.Drawing.Point(105, 7);
            this.rbCheckBoth.Name = "rbCheckBoth";
            this.rbCheckBoth.Size = new System.Drawing.Size(47, 17);
            this.rbCheckBoth.TabIndex = 1;
            this.rbCheckBoth.TabStop = true;
            this.rbCheckBoth.Text = "Both";
            this.rbCheckBoth.UseVisualStyleBackColor = true;
            // 
            // rbCheckFace
            // 
            this.rbCheckFace.AutoSize = true;
            this.rbCheckFace.Location = new System.Drawing.Point(10, 7);
            this.rbCheckFace.Name = "rbCheckFace";
            this.rbCheckFace.Size = new System.Drawing.Size(71, 17);
            this.rbCheckFace.TabIndex = 0;
            this.rbCheckFace.TabStop = true;
            this.rbCheckFace.Text = "Face only";
            this.rbCheckFace.UseVisualStyleBackColor = true;
            // 
            // pnCheckFacing
            // 
            this.pnCheckFacing.Controls.Add(this.rbCheckBoth);
            this.pnCheckFacing.Controls.Add(this.rbCheckFace);
            this.pnCheckFacing.Location = new System.Drawing.Point(80, 111);
            this.pnCheckFacing.Name = "pnCheckFacing";
            this.pnCheckFacing.Size = new System.Drawing.Size(180, 30);
            this.pnCheckFacing.TabIndex = 11;
            // 
            // rbCheck1bit
            // 
            this.rbCheck1bit.AutoSize = true;
            this.rbCheck1bit.Location = new System.Drawing.Point(13, 7);
            this.rbCheck1bit.Name = "rbCheck1bit";
            this.rbCheck1bit.Size = new System.Drawing.Size(31, 17);
            this.rbCheck1bit.TabIndex = 0;
            this.rbCheck1bit.TabStop = true;
            this.rbCheck1bit.Text = "2";
            this.rbCheck1bit.UseVisualStyleBackColor = true;
            // 
            // pnCheckGray
            // 
            this.pnCheckGray.Controls.Add(this.rbCheck1bit);
            this.pnCheckGray.Controls.Add(this.rbCheck4bit);
            this.pnCheckGray.Controls.Add(this.rbCheck8bit);
            this.pnCheckGray.Location = new System.Drawing.Point(80, 146);
            this.pnCheckGray.Name = "pnCheckGray";
            this.pnCheckGray.Size = new System.Drawing.Size(180, 30);
            this.pnCheckGray.TabIndex = 12;
            // 
            // rbCheck4bit
            // 
            this.rbCheck4bit.AutoSize = true;
            this.rbCheck4bit.Location = new System.Drawing.Point(66, 7);
            this.rbCheck4bit.Name = "rbCheck4bit";
            this.rbCheck4bit.Size = new System.Drawing.Size(37, 17);
            this.rbCheck4bit.TabIndex = 1;
            this.rbCheck4bit.TabStop = true;
            this.rbCheck4bit.Text = "16";
            this.rbCheck4bit.UseVisualStyleBackColor = true;
            // 
            // rbCheck8bit
            // 
            this.rbCheck8bit.AutoSize = true;
            this.rbCheck8bit.Location = new System.Drawing.Point(125, 7);
            this.rbCheck8bit.Name = "rbCheck8bit";
            this.rbCheck8bit.Size = new System.Drawing.Size(43, 17);
            this.rbCheck8bit.TabIndex = 2;
            this.rbCheck8bit.TabStop = true;
            this.rbCheck8bit.Text = "256";
            this.rbCheck8bit.UseVisualStyleBackColor = true;
            // 
            // gbTicketSettings
            // 
            this.gbTicketSettings.Controls.Add(this.lblTicketRes);
            this.gbTicketSettings.Controls.Add(this.pnTicketFacing);
            this.gbTicketSettings.Controls.Add(this.lblTicketFacing);
            this.gbTicketSettings.Controls.Add(this.lblTicketSize);
            this.gbTicketSettings.Controls.Add(this.pnTicketSize);
            this.gbTicketSettings.Controls.Add(this.lblTicketGray);
            this.gbTicketSettings.Controls.Add(this.pnTicketGray);
            this.gbTicketSettings.Controls.Add(this.pnTicketDpi);
            this.gbTicketSettings.Controls.Add(this.cbTicketEnable);
            this.gbTicketSettings.Location = new System.Drawing.Point(12, 203);
            this.gbTicketSettings.Name = "gbTicketSettings";
            this.gbTicketSettings.Size = new System.Drawing.Size(300, 185);
            this.gbTicketSettings.TabIndex = 17;
            this.gbTicketSettings.TabStop = false;
            this.gbTicketSettings.Text = "Ticket Settings";
            // 
            // lblTicketRes
            // 
            this.lblTicketRes.AutoSize = true;
            this.lblTicketRes.Location = new System.Drawing.Point(6, 50);
            this.lblTicketRes.Name = "lblTicketRes";
            this.lblTicketRes.Size = new System.Drawing.Size(57, 13);
            this.lblTicketRes.TabIndex = 11;
            this.lblTicketRes.Text = "Resolution";
            // 
            // pnTicketFacing
            // 
            this.pnTicketFacing.Controls.Add(this.rbTicketBoth);
            this.pnTicketFacing.Controls.Add(this.rbTicketFace);
            this.pnTicketFacing.Location = new System.Drawing.Point(80, 111);
            this.pnTicketFacing.Name = "pnTicketFacing";
            this.pnTicketFacing.Size = new System.Drawing.Size(180, 30);
            this.pnTicketFacing.TabIndex = 10;
            // 
            // rbTicketBoth
            // 
            this.rbTicketBoth.AutoSize = true;
            this.rbTicketBoth.Location = new System.Drawing.Point(105, 7);
            this.rbTicketBoth.Name = "rbTicketBoth";
            this.rbTicketBoth.Size = new System.Drawing.Size(47, 17);
            this.rbTicketBoth.TabIndex = 1;
            this.rbTicketBoth.TabStop = true;
            this.rbTicketBoth.Text = "Both";
            this.rbTicketBoth.UseVisualStyleBackColor = true;
            // 
            // rbTicketFace
            // 
            this.rbTicketFace.AutoSize = true;
            this.rbTicketFace.Location = new System.Drawing.Point(10, 7);
            this.rbTicketFace.Name = "rbTicketFace";
            this.rbTicketFace.Size = new System.Drawing.Size(71, 17);
            this.rbTicketFace.TabIndex = 0;
            this.rbTicketFace.TabStop = true;
            this.rbTicketFace.Text = "Face only";
            this.rbTicketFace.UseVisualStyleBackColor = true;
            // 
            // lblTicketFacing
            // 
            this.lblTicketFacing.AutoSize = true;
            this.lblTicketFacing.Location = new System.Drawing.Point(6, 120);
            this.lblTicketFacing.Name = "lblTicketFacing";
            this.lblTicketFacing.Size = new System.Drawing.Size(65, 13);
            this.lblTicketFacing.TabIndex = 9;
            this.lblTicketFacing.Text = "Image Sides";
            // 
            // lblTicketSize
            // 
            this.lblTicketSize.AutoSize = true;
            this.lblTicketSize.Location = new System.Drawing.Point(6, 85);
            this.lblTicketSize.Name = "lblTicketSize";
            this.lblTicketSize.Size = new System.Drawing.Size(59, 13);
            this.lblTicketSize.TabIndex = 8;
            this.lblTicketSize.Text = "Image Size";
            // 
            // pnTicketSize
            // 
            this.pnTicketSize.Controls.Add(this.rbTicketFull);
            this.pnTicketSize.Controls.Add(this.rbTicketOpt);
            this.pnTicketSize.Location = new System.Drawing.Point(80, 76);
            this.pnTicketSize.Name = "pnTicketSize";
            this.pnTicketSize.Size = new System.Drawing.Size(180, 30);
            this.pnTicketSize.TabIndex = 7;
            // 
            // rbTicketFull
            // 
            this.rbTicketFull.AutoSize = true;
            this.rbTicketFull.Location = new System.Drawing.Point(90, 7);
            this.rbTicketFull.Name = "rbTicketFull";
            this.rbTicketFull.Size = new System.Drawing.Size(41, 17);
            this.rbTicketFull.TabIndex = 1;
            this.rbTicketFull.TabStop = true;
            this.rbTicketFull.Text = "Full";
            this.rbTicketFull.UseVisualStyleBackColor = true;
            // 
            // rbTicketOpt
            // 
            this.rbTicketOpt.AutoSize = true;
            this.rbTicketOpt.Location = new System.Drawing.Point(10, 7);
            this.rbTicketOpt.Name = "rbTicketOpt";
            this.rbTicketOpt.Size = new System.Drawing.Size(47, 17);
            this.rbTicketOpt.TabIndex = 0;
            this.rbTicketOpt.TabStop = true;
            this.rbTicketOpt.Text = "OPT";
            this.rbTicketOpt.UseVisualStyleBackColor = true;
            // 
            // lblTicketGray
            // 
            this.lblTicketGray.AutoSize = true;
            this.lblTicketGray.Location = new System.Drawing.Point(6, 155);
            this.lblTicketGray.Name = "lblTicketGray";
            this.lblTicketGray.Size = new System.Drawing.Size(54, 13);
            this.lblTicketGray.TabIndex = 6;
            this.lblTicketGray.Text = "Grayscale";
            // 
            // pnTicketGray
            // 
            this.pnTicketGray.Controls.Add(this.rbTicket1bit);
            this.pnTicketGray.Controls.Add(this.rbTicket4bit);
            this.pnTicketGray.Controls.Add(this.rbTicket8bit);
            this.pnTicketGray.Location = new System.Drawing.Point(80, 146);
            this.pnTicketGray.Name = "pnTicketGray";
            this.pnTicketGray.Size = new System.Drawing.Size(180, 30);
            this.pnTicketGray.TabIndex = 5;
            // 
            // rbTicket1bit
            // 
            this.rbTicket1bit.AutoSize = true;
            this.rbTicket1bit.Location = new System.Drawing.Point(13, 7);
            this.rbTicket1bit.Name = "rbTicket1bit";
            this.rbTicket1bit.Size = new System.Drawing.Size(31, 17);
            this.rbTicket1bit.TabIndex = 0;
            this.rbTicket1bit.TabStop = true;
            this.rbTicket1bit.Text = "2";
            this.rbTicket1bit.UseVisualStyleBackColor = true;
            // 
            // rbTicket4bit
            // 
            this.rbTicket4bit.AutoSize = true;
            this.rbTicket4bit.Location = new System.Drawing.Point(66, 7);
            this.rbTicket4bit.Name = "rbTicket4bit";
            this.rbTicket4bit.Size = new System.Drawing.Size(37, 17);
            this.rbTicket4bit.TabIndex = 1;
            this.rbTicket4bit.TabStop = true;
            this.rbTicket4bit.Text = "16";
            this.rbTicket4bit.UseVisualStyleBackColor = true;
            // 
            // rbTicket8bit
            // 
            this.rbTicket8bit.AutoSize = true;
            this.rbTicket8bit.Location = new System.Drawing.Point(125, 7);
            this.rbTicket8bit.Name = "rbTicket8bit";
            this.rbTicket8bit.Size = new System.Drawing.Size(43, 17);
            this.rbTicket8bit.TabIndex = 2;
            this.rbTicket8bit.TabStop = true;
            this.rbTicket8bit.Text = "256";
            this.rbTicket8bit.UseVisualStyleBackColor = true;
            // 
            // pnTicketDpi
            // 
            this.pnTicketDpi.Controls.Add(this.rbTicket100dpi);
            this.pnTicketDpi.Controls.Add(this.rbTicket200dpi);
            this.pnTicketDpi.Location = new System.Drawing.Point(80, 41);
            this.pnTicketDpi.Name = "pnTicketDpi";
            this.pnTicketDpi.Size = new System.Drawing.Size(180, 30);
            this.pnTicketDpi.TabIndex = 4;
            // 
            // rbTicket100dpi
            // 
            this.rbTicket100dpi.AutoSize = true;
            this.rbTicket100dpi.Location = new System.Drawing.Point(10, 7);
            this.rbTicket100dpi.Name = "rbTicket100dpi";
            this.rbTicket100dpi.Size = new System.Drawing.Size(64, 17);
            this.rbTicket100dpi.TabIndex = 0;
            this.rbTicket100dpi.TabStop = true;
            this.rbTicket100dpi.Text = "100 DPI";
            this.rbTicket100dpi.UseVisualStyleBackColor = true;
            // 
            // rbTicket200dpi
            // 
            this.rbTicket200dpi.AutoSize = true;
            this.rbTicket200dpi.Location = new System.Drawing.Point(90, 7);
            this.rbTicket200dpi.Name = "rbTicket200dpi";
            this.rbTicket200dpi.Size = new System.Drawing.Size(64, 17);
            this.rbTicket200dpi.TabIndex = 1;
            this.rbTicket200dpi.TabStop = true;
            this.rbTicket200dpi.Text = "200 DPI";
            this.rbTicket200dpi.UseVisualStyleBackColor = true;
            // 
            // cbTicketEnable
            // 
            this.cbTicketEnable.AutoSize = true;
            this.cbTicketEnable.Location = new System.Drawing.Point(7, 20);
            this.cbTicketEnable.Name = "cbTicketEnable";
            this.cbTicketEnable.Size = new System.Drawing.Size(65, 17);
            this.cbTicketEnable.TabIndex = 3;
            this.cbTicketEnable.Text = "Enabled";
            this.cbTicketEnable.UseVisualStyleBackColor = true;
            this.cbTicketEnable.CheckedChanged += new System.EventHandler(this.cbTicketEnable_CheckedChanged);
            // 
            // gbGenSettings
            // 
            this.gbGenSettings.Controls.Add(this.lblGenRes);
            this.gbGenSettings.Controls.Add(this.pnGenFacing);
            this.gbGenSettings.Controls.Add(this.lblGenFacing);
            this.gbGenSettings.Controls.Add(this.lblGenSize);
            this.gbGenSettings.Controls.Add(this.pnGenSize);
            this.gbGenSettings.Controls.Add(this.lblGenGray);
            this.gbGenSettings.Controls.Add(this.pnGenGray);
            this.gbGenSettings.Controls.Add(this.pnGenDpi);
            this.gbGenSettings.Controls.Add(this.cbGenEnable);
            this.gbGenSettings.Location = new System.Drawing.Point(325, 203);
            this.gbGenSettings.Name = "gbGenSettings";
            this.gbGenSettings.Size = new System.Drawing.Size(300, 185);
            this.gbGenSettings.TabIndex = 18;
            this.gbGenSettings.TabStop = false;
            this.gbGenSettings.Text = "Generic Document Settings";
            // 
            // lblGenRes
            // 
            this.lblGenRes.AutoSize = true;
            this.lblGenRes.Location = new System.Drawing.Point(6, 50);
            this.lblGenRes.Name = "lblGenRes";
            this.lblGenRes.Size = new System.Drawing.Size(57, 13);
            this.lblGenRes.TabIndex = 11;
            this.lblGenRes.Text = "Resolution";
            // 
            // pnGenFacing
            // 
            this.pnGenFacing.Controls.Add(this.rbGenBoth);
            this.pnGenFacing.Controls.Add(this.rbGenFace);
            this.pnGenFacing.Location = new System.Drawing.Point(80, 111);
            this.pnGenFacing.Name = "pnGenFacing";
            this.pnGenFacing.Size = new System.Drawing.Size(180, 30);
            this.pnGenFacing.TabIndex = 10;
            // 
            // rbGenBoth
            // 
            this.rbGenBoth.AutoSize = true;
            this.rbGenBoth.Location = new System.Drawing.Point(105, 7);
            this.rbGenBoth.Name = "rbGenBoth";
            this.rbGenBoth.Size = new System.Drawing.Size(47, 17);
            this.rbGenBoth.TabIndex = 1;
            this.rbGenBoth.TabStop = true;
            this.rbGenBoth.Text = "Both";
            this.rbGenBoth.UseVisualStyleBackColor = true;
            // 
            // rbGenFace
            // 
            this.rbGenFace.AutoSize = true;
            this.rbGenFace.Location = new System.Drawing.Point(10, 7);
            this.rbGenFace.Name = "rbGenFace";
            this.rbGenFace.Size = new System.Drawing.Size(71, 17);
            this.rbGenFace.TabIndex = 0;
            this.rbGenFace.TabStop = true;
            this.rbGenFace.Text = "Face only";
            this.rbGenFace.UseVisualStyleBackColor = true;
            // 
            // lblGenFacing
            // 
            this.lblGenFacing.AutoSize = true;
            this.lblGenFacing.Location = new System.Drawing.Point(6, 120);
            this.lblGenFacing.Name = "lblGenFacing";
            this.lblGenFacing.Size = new System.Drawing.Size(65, 13);
            this.lblGenFacing.TabIndex = 9;
            this.lblGenFacing.Text = "Image Sides";
            // 
            // lblGenSize
            // 
            this.lblGenSize.AutoSize = true;
            this.lblGenSize.Location = new System.Drawing.Point(6, 85);
            this.lblGenSize.Name = "lblGenSize";
            this.lblGenSize.Size = new System.Drawing.Size(59, 13);
            this.lblGenSize.TabIndex = 8;
            this.lblGenSize.Text = "Image Size";
            // 
            // pnGenSize
            // 
            this.pnGenSize.Controls.Add(this.rbGenFull);
            this.pnGenSize.Controls.Add(this.rbGenOpt);
            this.pnGenSize.Location = new System.Drawing.Point(80, 76);
            this.pnGenSize.Name = "pnGenSize";
            this.pnGenSize.Size = new System.Drawing.Size(180, 30);
            this.pnGenSize.TabIndex = 7;
            // 
            // rbGenFull
            // 
            this.rbGenFull.AutoSize = true;
            this.rbGenFull.Location = new System.Drawing.Point(90, 7);
            this.rbGenFull.Name = "rbGenFull";
            this.rbGenFull.Size = new System.Drawing.Size(41, 17);
            this.rbGenFull.TabIndex = 1;
            this.rbGenFull.TabStop = true;
            this.rbGenFull.Text = "Full";
            this.rbGenFull.UseVisualStyleBackColor = true;
            // 
            // rbGenOpt
            // 
            this.rbGenOpt.AutoSize = true;
            this.rbGenOpt.Location = new System.Drawing.Point(10, 7);
            this.rbGenOpt.Name = "rbGenOpt";
            this.rbGenOpt.Size = new System.Drawing.Size(47, 17);
            this.rbGenOpt.TabIndex = 0;
            this.rbGenOpt.TabStop = true;
            this.rbGenOpt.Text = "OPT";
            this.rbGenOpt.UseVisualStyleBackColor = true;
            // 
            // lblGenGray
            // 
            this.lblGenGray.AutoSize = true;
            this.lblGenGray.Location = new System.Drawing.Point(6, 155);
            this.lblGenGray.Name = "lblGenGray";
            this.lblGenGray.Size = new System.Drawing.Size(54, 13);
            this.lblGenGray.TabIndex = 6;
            this.lblGenGray.Text = "Grayscale";
            // 
            // pnGenGray
            // 
            this.pnGenGray.Controls.Add(this.rbGen1bit);
            this.pnGenGray.Controls.Add(this.rbGen4bit);
            this.pnGenGray.Controls.Add(this.rbGen8bit);
            this.pnGenGray.Location = new System.Drawing.Point(80, 146);
            this.pnGenGray.Name = "pnGenGray";
            this.pnGenGray.Size = new System.Drawing.Size(180, 30);
            this.pnGenGray.TabIndex = 5;
            // 
            // rbGen1bit
            // 
            this.rbGen1bit.AutoSize = true;
            this.rbGen1bit.Location = new System.Drawing.Point(13, 7);
            this.rbGen1bit.Name = "rbGen1bit";
            this.rbGen1bit.Size = new System.Drawing.Size(31, 17);
            this.rbGen1bit.TabIndex = 0;
            this.rbGen1bit.TabStop = true;
            this.rbGen1bit.Text = "2";
            this.rbGen1bit.UseVisualStyleBackColor = true;
            // 
            // rbGen4bit
            // 
            this.rbGen4bit.AutoSize = true;
            this.rbGen4bit.Location = new System.Drawing.Point(66, 7);
            this.rbGen4bit.Name = "rbGen4bit";
            this.rbGen4bit.Size = new System.Drawing.Size(37, 17);
            this.rbGen4bit.TabIndex = 1;
            this.rbGen4bit.TabStop = true;
            this.rbGen4bit.Text = "16";
            this.rbGen4bit.UseVisualStyleBackColor = true;
            // 
            // rbGen8bit
            // 
            this.rbGen8bit.AutoSize = true;
            this.rbGen8bit.Location = new System.Drawing.Point(125, 7);
            this.rbGen8bit.Name = "rbGen8bit";
            this.rbGen8bit.Size = new System.Drawing.Size(43, 17);
            this.rbGen8bit.TabIndex = 2;
            this.rbGen8bit.TabStop = true;
            this.rbGen8bit.Text = "256";
            this.rbGen8bit.UseVisualStyleBackColor = true;
            // 
            // pnGenDpi
            // 
            this.pnGenDpi.Controls.Add(this.rbGen100dpi);
            this.pnGenDpi.Controls.Add(this.rbGen200dpi);
            this.pnGenDpi.Location = new System.Drawing.Point(80, 41);
            this.pnGenDpi.Name = "pnGenDpi";
            this.pnGenDpi.Size = new System.Drawing.Size(180, 30);
            this.pnGenDpi.TabIndex = 4;
            // 
            // rbGen100dpi
            // 
            this.rbGen100dpi.AutoSize = true;
            this.rbGen100dpi.Location = new System.Drawing.Point(10, 7);
            this.rbGen100dpi.Name = "rbGen100dpi";
            this.rbGen100dpi.Size = new System.Drawing.Size(64, 17);
            this.rbGen100dpi.TabIndex = 0;
            this.rbGen100dpi.TabStop = true;
            this.rbGen100dpi.Text = "100 DPI";
            this.rbGen100dpi.UseVisualStyleBackColor = true;
            // 
            // rbGen200dpi
            // 
            this.rbGen200dpi.AutoSize = true;
            this.rbGen200dpi.Location = new System.Drawing.Point(90, 7);
            this.rbGen200dpi.Name = "rbGen200dpi";
            this.rbGen200dpi.Size = new System.Drawing.Size(64, 17);
            this.rbGen200dpi.TabIndex = 1;
            this.rbGen200dpi.TabStop = true;
            this.rbGen200dpi.Text = "200 DPI";
            this.rbGen200dpi.UseVisualStyleBackColor = true;
            // 
            // cbGenEnable
            // 
            this.cbGenEnable.AutoSize = true;
            this.cbGenEnable.Location = new System.Drawing.Point(7, 20);
            this.cbGenEnable.Name = "cbGenEnable";
            this.cbGenEnable.Size = new System.Drawing.Size(65, 17);
            this.cbGenEnable.TabIndex = 3;
            this.cbGenEnable.Text = "Enabled";
            this.cbGenEnable.UseVisualStyleBackColor = true;
            this.cbGenEnable.CheckedChanged += new System.EventHandler(this.cbGenEnable_CheckedChanged);
            // 
            // gbSlip
            // 
            this.gbSlip.Controls.Add(this.cbDepSlip);
            this.gbSlip.Location = new System.Drawing.Point(167, 493);
            this.gbSlip.Name = "gbSlip";
            this.gbSlip.Size = new System.Drawing.Size(145, 40);
            this.gbSlip.TabIndex = 19;
            this.gbSlip.TabStop = false;
            this.gbSlip.Text = "Deposit Slip";
            // 
            // cbDepSlip
            // 
            this.cbDepSlip.AutoSize = true;
            this.cbDepSlip.Location = new System.Drawing.Point(15, 17);
            this.cbDepSlip.Name = "cbDepSlip";
            this.cbDepSlip.Size = new System.Drawing.Size(65, 17);
            this.cbDepSlip.TabIndex = 0;
            this.cbDepSlip.Text = "Enabled";
            this.cbDepSlip.UseVisualStyleBackColor = true;
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 576);
            this.Controls.Add(this.gbSlip);
            this.Controls.Add(this.gbGenSettings);
            this.Controls.Add(this.gbTicketSettings);
            this.Controls.Add(this.gbCheckSettings);
            this.Controls.Add(this.gbBatchRecon);
            this.Controls.Add(this.gbNotesSettings);
            this.Controls.Add(this.gbCurrency);
            this.Controls.Add(this.gbAutoStart);
            this.Controls.Add(this.gbSpeed);
            this.Controls.Add(this.gbMode);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.gbMode.ResumeLayout(false);
            this.gbMode.PerformLayout();
            this.gbSpeed.ResumeLayout(false);
            this.gbSpeed.PerformLayout();
            this.gbAutoStart.ResumeLayout(false);
            this.gbAutoStart.PerformLayout();
            this.gbCurrency.ResumeLayout(false);
            this.gbCurrency.PerformLayout();
            this.gbNotesSettings.ResumeLayout(false);
            this.gbNotesSettings.PerformLayout();
            this.gbBatchRecon.ResumeLayout(false);
            this.gbBatchRecon.PerformLayout();
            this.pnNoteDpi.ResumeLayout(false);
            this.pnNoteDpi.PerformLayout();
            this.pnNoteGray.ResumeLayout(false);
            this.pnNoteGray.PerformLayout();
            this.pnNoteSize.ResumeLayout(false);
            this.pnNoteSize.PerformLayout();
            this.pnNoteFacing.ResumeLayout(false);
            this.pnNoteFacing.PerformLayout();
            this.gbCheckSettings.ResumeLayout(false);
            this.gbCheckSettings.PerformLayout();
            this.pnCheckDpi.ResumeLayout(false);
            this.pnCheckDpi.PerformLayout();
            this.pnCheckSize.ResumeLayout(false);
            this.pnCheckSize.PerformLayout();
            this.pnCheckFacing.ResumeLayout(false);
            this.pnCheckFacing.PerformLayout();
            this.pnCheckGray.ResumeLayout(false);
            this.pnCheckGray.PerformLayout();
            this.gbTicketSettings.ResumeLayout(false);
            this.gbTicketSettings.PerformLayout();
            this.pnTicketFacing.ResumeLayout(false);
            this.pnTicketFacing.PerformLayout();
            this.pnTicketSize.ResumeLayout(false);
            this.pnTicketSize.PerformLayout();
            this.pnTicketGray.ResumeLayout(false);
            this.pnTicketGray.PerformLayout();
            this.pnTicketDpi.ResumeLayout(false);
            this.pnTicketDpi.PerformLayout();
            this.gbGenSettings.ResumeLayout(false);
            this.gbGenSettings.PerformLayout();
            this.pnGenFacing.ResumeLayout(false);
            this.pnGenFacing.PerformLayout();
            this.pnGenSize.ResumeLayout(false);
            this.pnGenSize.PerformLayout();
            this.pnGenGray.ResumeLayout(false);
            this.pnGenGray.PerformLayout();
            this.pnGenDpi.ResumeLayout(false);
            this.pnGenDpi.PerformLayout();
            this.gbSlip.ResumeLayout(false);
            this.gbSlip.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
