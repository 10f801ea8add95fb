/*
 * Stores scanned-document data in a DB2 database over one shared ODBC connection: devices,
 * batches, sub-batches, image records, and the notes, checks, tickets and unknown documents that
 * point at them. Connect opens the connection that every other query uses, so it has to succeed
 * before any other call. Batch IDs come from FindBatch or SetBatchInfo and are passed into the
 * sub-batch methods. Image IDs come from WriteCompleteImageRecord or InsertImage. Document rows
 * then take the sub-batch and image IDs. Most methods catch their own exceptions and report
 * failure as 0, -1, false or an empty string instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using VELLENOCommon;

namespace VELLENODataBase
{
    /// <summary>
    /// Summary description for IMSODBCDB2.
    /// </summary>
    public class IMSODBCDB2 : VELLENODatabase
    {
        /// <summary>
        /// The single connection shared by every query. It stays null until Connect assigns it, so
        /// Connected and Disconnect throw if they are called first.
        /// </summary>
        OdbcConnection ODBCConn;

        public override bool Connected
        {
            get
            {
                // Any state other than Open, such as Closed, Connecting or Broken, counts as not
                // connected.
                if (ODBCConn.State != ConnectionState.Open)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Creates and opens a new connection from the string, then runs the two path lookups.
        /// Returns false if opening or either lookup throws. In that case ODBCConn still holds the
        /// newly created object, whether or not it opened.
        /// </summary>
        public override bool Connect(string ConnectionString)
        {
            try
            {
                ODBCConn = new OdbcConnection(ConnectionString);
                ODBCConn.Open();

                // These run only after Open succeeds. If either throws, Connect returns false even
                // though the connection is left open.
                RetrieveDocumentStorageDirPath();
                RetrieveDocumentReferencePath();

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the connection when the object is finalized. Every exception is swallowed, which
        /// also covers a null connection when Connect never ran.
        /// </summary>
        ~IMSODBCDB2()
        {
            try
            {
                ODBCConn.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closing an already closed OdbcConnection does nothing, but this throws if Connect never
        /// assigned the connection.
        /// </summary>
        public override void Disconnect()
        {
            ODBCConn.Close();
        }

        /// <summary>
        /// Returns true only when at least one Device row has this ID. No match and a database
        /// error both return false, so callers cannot tell them apart.
        /// </summary>
        public override Boolean FindDevice(string DeviceID)
        {
            try
            {
                String s = "Select DeviceID from device where DeviceID = ?";

                OdbcDataAdapter oda = new OdbcDataAdapter(s, ODBCConn);
                // ODBC binds the ? markers by position in the order parameters are added; the "@"
                // name is only a label.
                oda.SelectCommand.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                DataSet ds = new DataSet();
                oda.Fill(ds, "device");

                if (ds.Tables[0].Rows.Count > 0)
                    return true;
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// The flag alone chooses between update and insert; no lookup happens here. An insert
        /// stores only the type, the ID and a fixed display type, so batch and sign-on/off values
        /// are written only by a later call that passes true.
        /// </summary>
        public override Boolean SetDeviceInfo(Boolean DevicePresentInDatabase, String DeviceID, String DeviceType, Int64 i64CurrentBatch, DateTime SignedOn, DateTime SignedOff)
        {
            try
            {
                string s;

                if (DevicePresentInDatabase)
                {
                    // The batch number and both times are written into the SQL text, with the
                    // times in the 24-hour yyyy-MM-dd HH:mm:ss pattern. The two ? markers take
                    // DeviceType and then DeviceID, matching the order of the Add calls below.
                    s = "Update Device set Lastbatch = '" + i64CurrentBatch + "', DeviceType = ?, SignedOnDate = '" + SignedOn.ToString("yyyy-MM-dd HH:mm:ss") + "', " +
                        "SignedOffDate = '" + SignedOff.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                        " where DeviceID = ?";
                    OdbcCommand cmd = new OdbcCommand(s, ODBCConn);
                    cmd.Parameters.Add("@DeviceType", DbType.AnsiString).Value = DeviceType;
                    cmd.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Only DeviceType and DeviceID are bound; the displaytype value is a fixed
                    // literal in the statement.
                    s = "insert into Device (DeviceType, DeviceID, displaytype) values (?, ?, 'iFX')";
                    OdbcCommand cmd = new OdbcCommand(s, ODBCConn);
                    cmd.Parameters.Add("@DeviceType", DbType.AnsiString).Value = DeviceType;
                    cmd.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the highest BatchID for this device, batch number and start time. Returns 0 when
        /// no row matches, because Rows[0] then throws and is caught, and 0 on any other error. The
        /// start time is first reformatted by TransformDate; a time it cannot parse is compared as
        /// an empty string.
        /// </summary>
        public override Int64 FindBatch(string DeviceID, string BatchNumber, string BatchStartTime)
        {
            try
            {
                BatchStartTime = TransformDate(BatchStartTime);
                
                // Sorting by BatchID descending and keeping one row picks the newest batch when
                // several share the same device, number and start time.
                OdbcDataAdapter oda = new OdbcDataAdapter( "Select BatchID from Batch where DeviceID = ? and BatchNumber = ? and StartTime = ? order by BatchID desc fetch first 1 rows only", ODBCConn);
                oda.SelectCommand.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                oda.SelectCommand.Parameters.Add("@BatchNumber", DbType.AnsiString).Value = BatchNumber;
                oda.SelectCommand.Parameters.Add("@StartTime", DbType.AnsiString).Value = BatchStartTime;
                DataSet ds = new DataSet();
                oda.Fill(ds, "Batch");

                // The column is located by name, and its value goes through text before parsing,
                // so BatchID 42 becomes "42" and then 42.
                return Int64.Parse(ds.Tables[0].Rows[0].ItemArray.GetValue(ds.Tables[0].Columns.IndexOf("BatchID")).ToString());
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// A nonzero i64CurrentBatch updates that batch and returns the same ID. Zero inserts a new
        /// batch and returns its generated BatchID. Any error returns 0. BatchTextField needs at
        /// least six non-null entries, and BatchSubBatchCount must not be null; otherwise the
        /// Length checks throw and the method returns 0.
        /// </summary>
        public override Int64 SetBatchInfo(String DeviceID, Int64 i64CurrentBatch, String BatchNumber, String BatchStartTime, String BatchEndTime, String BatchSubBatchCount, String[] BatchTextField)
        {
            try
            {
                BatchStartTime = TransformDate(BatchStartTime);
                BatchEndTime = TransformDate(BatchEndTime);
                if (i64CurrentBatch != 0)
                {
                    // LastUpdate is always set, from this machine's local clock. Because the SET
                    // list therefore already has one entry, each optional column can be appended
                    // with a leading comma.
                    StringBuilder updateString = new StringBuilder(
                        "Update Batch set LastUpdate = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");

                    // An empty end time, including one TransformDate could not parse, leaves
                    // endtime unchanged.
                    if (BatchEndTime.Length != 0)
                        updateString.Append(", endtime = '" + BatchEndTime + "'");
                    if (BatchSubBatchCount.Length != 0)
                        updateString.Append(", SubBatchCount = ?");

                    // The only ? in the statement is SubBatchCount, so the single parameter added
                    // below lines up with it. The batch ID is written into the WHERE text.
                    updateString.Append(" where BatchID = " + i64CurrentBatch);

                    OdbcCommand cmd = new OdbcCommand(updateString.ToString(), ODBCConn);
                    if (BatchSubBatchCount.Length != 0)
                        cmd.Parameters.Add("@SubBatchCount", DbType.AnsiString).Value = BatchSubBatchCount;
                    cmd.ExecuteNonQuery();

                    return i64CurrentBatch;
                }
                else
                {
                    // DB2's select from final table(insert ...) returns the generated key in the
                    // same statement. Columns are appended in a fixed order: DeviceID,
                    // BatchNumber, StartTime, the optional SubBatchCount, then TextFieldA to
                    // TextFieldF for each non-empty entry at index 0 to 5.
                    StringBuilder insertString = new StringBuilder("select BatchID from final table(insert into batch (DeviceID, BatchNumber, StartTime");

                    if (BatchSubBatchCount.Length != 0)
                        insertString.Append(", SubBatchCount");
                    if (BatchTextField[0].Length != 0)
                        insertString.Append(", TextFieldA");
                    if (BatchTextField[1].Length != 0)
                        insertString.Append(", TextFieldB");
                    if (BatchTextField[2].Length != 0)
                        insertString.Append(", TextFieldC");
                    if (BatchTextField[3].Length != 0)
                        insertString.Append(", TextFieldD");
                    if (BatchTextField[4].Length != 0)
                        insertString.Append(", TextFieldE");
                    if (BatchTextField[5].Length != 0)
                        insertString.Append(", TextFieldF");

                    // StartTime goes in as a literal, so the parameters begin with DeviceID and
                    // BatchNumber. Example: with a count of "5" and only entry 2 set, the columns
                    // end in StartTime, SubBatchCount, TextFieldC and the values in (?, ?, 'time',
                    // ?, ?).
                    insertString.Append(") values (?, ?, '" + BatchStartTime + "'");

                    if (BatchSubBatchCount.Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[0].Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[1].Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[2].Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[3].Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[4].Length != 0)
                        insertString.Append(", ?");
                    if (BatchTextField[5].Length != 0)
                        insertString.Append(", ?");

                    // The first parenthesis closes the values list and the second closes the final
                    // table( wrapper.
                    insertString.Append("))");

                    OdbcDataAdapter oda = new OdbcDataAdapter(insertString.ToString(), ODBCConn);
                    oda.SelectCommand.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                    oda.SelectCommand.Parameters.Add("@BatchNumber", DbType.AnsiString).Value = BatchNumber;
                    if (BatchSubBatchCount.Length != 0)
                        oda.SelectCommand.Parameters.Add("@SubBatchCount", DbType.AnsiString).Value = BatchSubBatchCount;
                    // The loop adds the text fields in index order and skips the same empty
                    // entries as the two lists above, so the count and order of parameters match
                    // the ? markers.
                    for (int i = 0; i < 6; i++)
                    {
                        if (BatchTextField[i].Length != 0)
                            oda.SelectCommand.Parameters.Add("@TextField" + i, DbType.AnsiString).Value = BatchTextField[i];
                    }
                    DataSet ds = new DataSet();
                    oda.Fill(ds, "Batch");
                    // The single result row holds the new BatchID in its only column.
                    return Int64.Parse(ds.Tables[0].Rows[0].ItemArray[0].ToString());
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same lookup as FindBatch, keyed by device, sub-batch number and batch ID instead of
        /// start time. Returns the newest SubBatchID, or 0 when none matches or on error.
        /// </summary>
        public override Int64 FindSubBatch(String DeviceID, String SubBatchNumber, Int64 i64CurrentBatch)
        {
            try
            {
                // The batch ID is written into the text as a quoted literal, so only the device
                // and sub-batch number are bound as parameters.
                OdbcDataAdapter oda = new OdbcDataAdapter("Select SubBatchID from SubBatch where DeviceID = ? and SubBatchNumber = ? and BatchID = '" + i64CurrentBatch + "' order by SubBatchID desc fetch first 1 rows only", ODBCConn);
                oda.SelectCommand.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                oda.SelectCommand.Parameters.Add("@SubBatchNumber", DbType.AnsiString).Value = SubBatchNumber;

                DataSet ds = new DataSet();
                // The name passed to Fill only names the DataTable; the query reads SubBatch.
                oda.Fill(ds, "Batch");
                return Int64.Parse(ds.Tables[0].Rows[0].ItemArray.GetValue(ds.Tables[0].Columns.IndexOf("SubBatchID")).ToString());
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// A positive i64CurrentSubBatch updates that sub-batch and returns the same ID. Otherwise
        /// a new row is inserted and its generated SubBatchID returned. Any error returns 0.
        /// SubBatchTextField has the same six-entry, non-null requirement as in SetBatchInfo.
        /// </summary>
        public override Int64 SetSubBatchInfo(String DeviceID, Int64 i64CurrentBatch, Int64 i64CurrentSubBatch, String SubBatchNumber, String SubBatchStartTime, String SubBatchEndTime, String SubBatchDocumentCount, String[] SubBatchTextField)
        {
            try
            {
                SubBatchStartTime = TransformDate(SubBatchStartTime);
                SubBatchEndTime = TransformDate(SubBatchEndTime);
                // The test is > 0, unlike the != 0 in SetBatchInfo, so a negative sub-batch ID
                // also inserts a new row.
                if (i64CurrentSubBatch > 0)
                {
                    // LastUpdate is always set here too, so the optional pieces below can start
                    // with a comma.
                    StringBuilder updateString = new StringBuilder("Update SubBatch set LastUpdate = '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'");

                    if (SubBatchEndTime.Length != 0)
                        updateString.Append(", endtime = '" + SubBatchEndTime + "'");
                    if (SubBatchDocumentCount.Length != 0)
                        updateString.Append(", DocumentCount = ?");

                    // DocumentCount is the only ? in the statement, matching the single optional
                    // parameter added below.
                    updateString.Append(" where SubBatchID = " + i64CurrentSubBatch);

                    OdbcCommand cmd = new OdbcCommand(updateString.ToString(), ODBCConn);
                    if (SubBatchDocumentCount.Length != 0)
                        cmd.Parameters.Add("@DocumentCount", DbType.AnsiString).Value = SubBatchDocumentCount;
                    cmd.ExecuteNonQuery();

                    return i64CurrentSubBatch;
                }
                else
                {
                    // The column order is DeviceID, SubBatchNumber, StartTime, the optional
                    // DocumentCount, TextFieldA to TextFieldF for non-empty entries, and finally
                    // BatchId.
                    StringBuilder insertString = new StringBuilder("select SubBatchID from final table(insert into SubBatch (DeviceID, SubBatchNumber, StartTime");
                    if (SubBatchDocumentCount.Length != 0)
                        insertString.Append(", DocumentCount");
                    if (SubBatchTextField[0].Length != 0)
                        insertString.Append(", TextFieldA");
                    if (SubBatchTextField[1].Length != 0)
                        insertString.Append(", TextFieldB");
                    if (SubBatchTextField[2].Length != 0)
                        insertString.Append(", TextFieldC");
                    if (SubBatchTextField[3].Length != 0)
                        insertString.Append(", TextFieldD");
                    if (SubBatchTextField[4].Length != 0)
                        insertString.Append(", TextFieldE");
                    if (SubBatchTextField[5].Length != 0)
                        insertString.Append(", TextFieldF");
                    // BatchId is added only for a nonzero batch, so a sub-batch inserted with
                    // batch 0 gets no batch link.
                    if (i64CurrentBatch != 0)
                        insertString.Append(", BatchId");

                    // StartTime is a literal, so the bound parameters start with DeviceID and
                    // SubBatchNumber.
                    insertString.Append(") values (?, ?, '" + SubBatchStartTime + "'");

                    if (SubBatchDocumentCount.Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[0].Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[1].Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[2].Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[3].Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[4].Length != 0)
                        insertString.Append(", ?");
                    if (SubBatchTextField[5].Length != 0)
                        insertString.Append(", ?");
                    // BatchId goes in as a quoted literal at the very end, so it does not shift
                    // the positional binding of the ? markers before it.
                    if (i64CurrentBatch != 0)
                        insertString.Append(", '" + i64CurrentBatch + "'");

                    insertString.Append("))");

                    OdbcDataAdapter oda = new OdbcDataAdapter(insertString.ToString(), ODBCConn);
                    oda.SelectCommand.Parameters.Add("@DeviceID", DbType.AnsiString).Value = DeviceID;
                    oda.SelectCommand.Parameters.Add("@SubBatchNumber", DbType.AnsiString).Value = SubBatchNumber;
                    if (SubBatchDocumentCount.Length != 0)
                        oda.SelectCommand.Parameters.Add("@DocumentCount", DbType.AnsiString).Value = SubBatchDocumentCount;
                    // Parameters are added in index order, skipping the same empty entries as the
                    // column and value lists, so they stay aligned with the ? markers.
                    for (int i = 0; i < 6; i++)
                    {
                        if (SubBatchTextField[i].Length != 0)
                            oda.SelectCommand.Parameters.Add("@TextField" + i, DbType.AnsiString).Value = SubBatchTextField[i];
                    }
                    DataSet ds = new DataSet();
                    oda.Fill(ds, "SubBatch");
                    // The only column of the single result row is the new SubBatchID.
                    return Int64.Parse(ds.Tables[0].Rows[0].ItemArray[0].ToString());
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts height, width, file path and URL, and returns the generated ImageID. Returns 0
        /// on any failure, including a result with no row: Read then returns false and reader[0]
        /// throws.
        /// </summary>
        public override Int64 InsertImage(int height, int width, String sFinalFilePath, String sReferencePath)
        {
            try
            {
                OdbcCommand InsertImageCMD = new OdbcCommand("Select ImageID from Final table(Insert into Images (ImageHeight, ImageWidth, ImageFilePath, ImageFileUrl) Values(?,?,?,?))", ODBCConn);
                InsertImageCMD.Parameters.Add("@Height", DbType.Int32).Value = height;
                InsertImageCMD.Parameters.Add("@Width", DbType.Int32).Value = width;
                InsertImageCMD.Parameters.Add("@ImagePath", DbType.AnsiString).Value = sFinalFilePath;
                InsertImageCMD.Parameters.Add("@ImageURL", DbType.AnsiString).Value = sReferencePath;
                DataSet imageset = new DataSet();
                OdbcDataReader reader = InsertImageCMD.ExecuteReader();
                reader.Read();
                // The first column of the returned row is the ImageID; it is read as text and then
                // parsed.
                String bob = reader[0].ToString();
                reader.Close();
                return Int64.Parse(bob);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A NoteID of -1 inserts a note and returns its new NoteID. Any other NoteID updates that
        /// note and returns the same value. Both paths return -1 on failure.
        /// </summary>
        public override Int64 InsertNote(String Currency, Int64 NoteID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, String SerialNumber, String Denomination, Int32 SequenceNumber, Int32 Series)
        {
            if (NoteID == -1)
            {
                try
                {
                    OdbcCommand InsertNoteCMD;

                    // A note with only a rear image gets that image as its front. For example,
                    // front 0 and rear 7 store ImageID 7 and, because rear is nonzero, BackImageID
                    // 7 as well.
                    if (i64FrontImageID == 0)
                        i64FrontImageID = i64RearImageID;

                    // Two statement forms exist so that BackImageID is omitted entirely when there
                    // is no rear image.
                    if (i64RearImageID == 0)
                    {
                        InsertNoteCMD = new OdbcCommand("Select NoteID from Final table(insert into notes (Denomination, SerialNumber, ImageID, SubBatchID, CurrencyCode, DocumentNumber, Series) values (?, ?, ?, ?, ?, ?, ?))", ODBCConn);
                    }
                    else
                    {
                        InsertNoteCMD = new OdbcCommand("Select NoteID from Final table(insert into notes (Denomination, SerialNumber, ImageID, SubBatchID, CurrencyCode, DocumentNumber, Series, BackImageID) values (?, ?, ?, ?, ?, ?, ?, ?))", ODBCConn);
                    }

                    InsertNoteCMD.Parameters.Add("@Denomination", DbType.AnsiString).Value = Denomination;
                    InsertNoteCMD.Parameters.Add("@SerialNumber", DbType.AnsiString).Value = SerialNumber;
                    InsertNoteCMD.Parameters.Add("@ImageID", DbType.Int64).Value = i64FrontImageID;
                    InsertNoteCMD.Parameters.Add("@SubBatchID", DbType.Int64).Value = i64CurrentSubBatch;
                    InsertNoteCMD.Parameters.Add("@CurrencyCode", DbType.AnsiString).Value = Currency;
                    InsertNoteCMD.Parameters.Add("@DocumentNumber", DbType.Int32).Value = SequenceNumber;
                    InsertNoteCMD.Parameters.Add("@Series", DbType.Int32).Value = Series;
                    // parameters are bound by position: the back image is the last column
                    if (i64RearImageID != 0)
                        InsertNoteCMD.Parameters.Add("@BackImageId", DbType.Int64).Value = i64RearImageID;
                    DataSet imageset = new DataSet();
                    OdbcDataReader reader = InsertNoteCMD.ExecuteReader();
                    reader.Read();
                    String bob = reader[0].ToString();
                    reader.Close();

                    // The parsed first column of the result row is the generated NoteID.
                    return Int64.Parse(bob);
                }
                catch
                {
                    return -1;
                }
            }
            else // This is an update
            {
                try
                {
                    String cmdString;

                    // A nonzero front image updates denomination, serial, currency, series and
                    // front image. A zero front image sets only BackImageID. The row must match
                    // both DocumentNumber and NoteID, and the IDs, series and sequence are written
                    // into the text as literals.
                    if (i64FrontImageID != 0)
                        cmdString = "update Notes set Denomination = ?, SerialNumber = ?, ImageID = " + i64FrontImageID + ", CurrencyCode = ?, Series = " + Series +" where DocumentNumber = " + SequenceNumber + " and NoteID = " + NoteID;
                    else
                        cmdString = "update Notes set BackImageID = " + i64RearImageID + " where DocumentNumber = " + SequenceNumber + " and NoteID = " + NoteID;

                    OdbcCommand UpdateNoteCMD = new OdbcCommand(cmdString, ODBCConn);
                    // Only the front-image form has ? markers, in the order denomination, serial,
                    // currency; the back-image form binds nothing.
                    if (i64FrontImageID != 0)
                    {
                        UpdateNoteCMD.Parameters.Add("@Denomination", DbType.AnsiString).Value = Denomination;
                        UpdateNoteCMD.Parameters.Add("@SerialNumber", DbType.AnsiString).Value = SerialNumber;
                        UpdateNoteCMD.Parameters.Add("@CurrencyCode", DbType.AnsiString).Value = Currency;
                    }
                    UpdateNoteCMD.ExecuteNonQuery();

                    // The caller's NoteID is returned whether or not any row matched.
                    return NoteID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// A CheckID of -1 inserts a check and returns its new CheckID; any other value updates and
        /// returns that CheckID. Failures return -1. Unlike InsertNote, a zero front image is
        /// stored as 0 rather than replaced by the rear image.
        /// </summary>
        public override Int64 InsertCheck(String MicrNumber, Int64 CheckID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber, String Currency, float amount, bool modified)
        {
            if (CheckID == -1)
            {
                try
                {
                    OdbcCommand InsertCheckCMD;

                    // With no rear image, the statement without BackImageID is used, so only five
                    // values are bound.
                    if (i64RearImageID == 0)
                    {
                        InsertCheckCMD = new OdbcCommand("select CheckID from Final table(insert into Checks (Micr#, FrontImageID, SubBatchID, CurrencyCode, DocumentNumber) values (?, ?, ?, ?, ?))", ODBCConn);
                    }
                    else
                    {
                        InsertCheckCMD = new OdbcCommand("select CheckID from Final table(insert into Checks (Micr#, FrontImageID, SubBatchID, CurrencyCode, DocumentNumber, BackImageID) values (?, ?, ?, ?, ?, ?))", ODBCConn);
                    }

                    InsertCheckCMD.Parameters.Add("@Micr#", DbType.AnsiString).Value = MicrNumber;
                    InsertCheckCMD.Parameters.Add("@FrontImageID", DbType.Int64).Value = i64FrontImageID;
                    InsertCheckCMD.Parameters.Add("@SubBatchID", DbType.Int64).Value = i64CurrentSubBatch;
                    InsertCheckCMD.Parameters.Add("@CurrencyCode", DbType.AnsiString).Value = Currency;
                    InsertCheckCMD.Parameters.Add("@DocumentNumber", DbType.Int32).Value = SequenceNumber;
                    // parameters are bound by position: the back image is the last column
                    if (i64RearImageID != 0)
                        InsertCheckCMD.Parameters.Add("@BackImageID", DbType.Int64).Value = i64RearImageID;

                    DataSet imageset = new DataSet();
                    OdbcDataReader reader = InsertCheckCMD.ExecuteReader();
                    reader.Read();
                    String bob = reader[0].ToString();
                    reader.Close();

                    return Int64.Parse(bob);
                }
                catch
                {
                    return -1;
                }
            }
            else // This is an update
            {
                try
                {
                    String cmdString;

                    // The update finds the check by sub-batch and document number, not by CheckID.
                    // A nonzero front image sets the front image and MICR; otherwise only
                    // BackImageID is set.
                    if (0 != i64FrontImageID)
                        cmdString = "update Checks set FrontImageID = "+i64FrontImageID+", Micr# = ? where SubBatchID = "+i64CurrentSubBatch+" and DocumentNumber = "+SequenceNumber;
                    else
                        cmdString = "update Checks set BackImageID = "+i64RearImageID+" where SubBatchID = "+i64CurrentSubBatch+" and DocumentNumber = "+SequenceNumber;

                    OdbcCommand UpdateCheckCMD = new OdbcCommand(cmdString, ODBCConn);
                    // Only the front-image form has a ? marker, for the MICR number.
                    if (0 != i64FrontImageID)
                        UpdateCheckCMD.Parameters.Add("@Micr#", DbType.AnsiString).Value = MicrNumber;
                    UpdateCheckCMD.ExecuteNonQuery();

                    // The caller's CheckID is returned whether or not any row matched.
                    return CheckID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Inserts a ticket with the currency code fixed in the SQL. Returns 0 on success and -1 on
        /// failure, so callers get no ticket ID and can only test for -1.
        /// </summary>
        public override Int64 InsertTicket(String TicketNumber, Int64 TicketID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            try
            {
                // The four ? markers take ticket number, image, sub-batch and document number; the
                // currency literal sits between them and binds nothing.
                OdbcCommand cmd = new OdbcCommand("insert into Tickets (TicketNumber, ImageID, SubBatchID, CurrencyCode, DocumentNumber) values (?, ?, ?, 'USD', ?)", ODBCConn);
                cmd.Parameters.Add("@TicketNumber", DbType.AnsiString).Value = TicketNumber;
                cmd.Parameters.Add("@ImageID", DbType.Int64).Value = i64FrontImageID;
                cmd.Parameters.Add("@SubBatchID", DbType.Int64).Value = i64CurrentSubBatch;
                cmd.Parameters.Add("@DocumentNumber", DbType.Int32).Value = SequenceNumber;
                cmd.ExecuteNonQuery();

                return 0;

            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Inserts a row for an unrecognised document. Returns 0 on success and -1 on failure.
        /// </summary>
        public override Int64 InsertUnknown(Int64 UnknownID, Int64 i64FrontImageID, Int64 i64RearImageID, Int64 i64CurrentSubBatch, Int32 SequenceNumber)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand("insert into UnknownDocs (ImageID, SubBatchID, DocumentNumber) values (?, ?, ?)", ODBCConn);
                cmd.Parameters.Add("@ImageID", DbType.Int64).Value = i64FrontImageID;
                cmd.Parameters.Add("@SubBatchID", DbType.Int64).Value = i64CurrentSubBatch;
                cmd.Parameters.Add("@DocumentNumber", DbType.Int32).Value = SequenceNumber;
                cmd.ExecuteNonQuery();

                return 0;

            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Marks a document valid by trying Notes, Checks, Tickets and then Documents, stopping at
        /// the first update that changes a row. For example, for a check the Notes update changes 0
        /// rows, the Checks update changes 1, and the last two are skipped. If no table matches, a
        /// MissingDocuments row is written instead. Returns true in both cases and false only on an
        /// exception.
        /// </summary>
        public override bool SetNoteValid(Int64 i64CurrentSubBatch, Int32 DocumentNumber, string serialNumber)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand("update Notes set Valid = 1 where SubBatchID = '" + i64CurrentSubBatch + "' and DocumentNumber = '" + DocumentNumber + "'", ODBCConn);
                int affectedRows = cmd.ExecuteNonQuery();

                if (0 == affectedRows)
                {
                    cmd = new OdbcCommand("update Checks set Valid = 1 where SubBatchID = '" + i64CurrentSubBatch + "' and DocumentNumber = '" + DocumentNumber + "'", ODBCConn);
                    affectedRows = cmd.ExecuteNonQuery();
                }

                if (0 == affectedRows)
                {
                    cmd = new OdbcCommand("update Tickets set Valid = 1 where SubBatchID = '" + i64CurrentSubBatch + "' and DocumentNumber = '" + DocumentNumber + "'", ODBCConn);
                    affectedRows = cmd.ExecuteNonQuery();
                }

                if (0 == affectedRows)
                {
                    cmd = new OdbcCommand("update Documents set Valid = 1 where SubBatchID = '" + i64CurrentSubBatch + "' and DocumentNumber = '" + DocumentNumber + "'", ODBCConn);
                    affectedRows = cmd.ExecuteNonQuery();
                }

                // Reached only when none of the four updates changed a row, so the document exists
                // in none of those tables.
                if (0 == affectedRows)
                {
                    // still not valid so insert a warning 
                  string SerialNo;

                  // A null serial is stored as the text NONE so that the third column always gets
                  // a value.
                  if (serialNumber == null) SerialNo = "NONE"; else SerialNo = serialNumber;
                    
                    // There is no column list, so this depends on MissingDocuments having exactly
                    // three columns: sub-batch, document number and serial.
                    cmd = new OdbcCommand("INSERT INTO MissingDocuments VALUES ('" + i64CurrentSubBatch + "', '" + DocumentNumber + "', ?)", ODBCConn);
                    cmd.Parameters.Add("@SerialNumber", DbType.AnsiString).Value = SerialNo;
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the note's current serial and, if it differs, writes the new one while keeping the
        /// old one in OrgSerialNumber. A stored NULL comes back as DBNull, the string cast throws,
        /// and the method returns false. With no matching note the scalar is null, and the update
        /// runs against no rows.
        /// </summary>
        public override bool SetSerialNumber(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SerialNumber)
        {
            try
            {
                OdbcCommand cmd = new OdbcCommand("SELECT SerialNumber FROM Notes WHERE SubBatchID = '" + i64CurrentSubBatch + "' AND DocumentNumber = '" + DocumentNumber + "'", ODBCConn);

                string origSerialNumber = (string)cmd.ExecuteScalar();

                // The comparison is an ordinal string comparison. An unchanged serial skips the
                // write, so an earlier OrgSerialNumber is not overwritten.
                if (origSerialNumber != SerialNumber)
                {
                    OdbcCommand savecmd = new OdbcCommand("UPDATE Notes SET SerialNumber = ?, OrgSerialNumber = ? WHERE SubBatchID = '" + i64CurrentSubBatch + "' AND DocumentNumber = '" + DocumentNumber + "'", ODBCConn);
                    // Nulls are written as empty strings. The two ? markers take the new serial
                    // and then the original, in that order.
                    savecmd.Parameters.Add("@SerialNumber", DbType.AnsiString).Value = SerialNumber ?? "";
                    savecmd.Parameters.Add("@OrgSerialNumber", DbType.AnsiString).Value = origSerialNumber ?? "";
                    savecmd.ExecuteNonQuery();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Within one UPDATE, every SET expression reads the row's values from before the update,
        /// so OrgSerialNumber receives the old serial. This always writes, even when the serial is
        /// unchanged, and applies to every note with this document number and sub-batch.
        /// </summary>
        public override bool CorrectNoteSerialNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
            try
            {
                String cmdString = "update notes set OrgSerialNumber = SerialNumber, SerialNumber = ? where NoteID IN (select NoteID from Notes where DocumentNumber = "+ DocumentNumber + " and SubBatchID = " + i64CurrentSubBatch + ")";
                OdbcCommand cmd = new OdbcCommand(cmdString, ODBCConn);
                cmd.Parameters.Add("@SerialNumber", DbType.AnsiString).Value = SerialNumber;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works like CorrectNoteSerialNumber on the Checks table: the old MICR moves to OrgMicr#
        /// and the SerialNumber argument becomes the new MICR.
        /// </summary>
        public override bool CorrectCheckMicrNumber(Int64 i64CurrentSubBatch, String SerialNumber, Int32 DocumentNumber)
        {
            try
            {
                String cmdString = "update Checks set OrgMicr# = Micr#, Micr# = ? where CheckID IN (select CheckID from Checks where DocumentNumber = " + DocumentNumber + " and SubBatchID = " + i64CurrentSubBatch + ")";
                OdbcCommand cmd = new OdbcCommand(cmdString, ODBCConn);
                cmd.Parameters.Add("@Micr#", DbType.AnsiString).Value = SerialNumber;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Works like CorrectNoteSerialNumber on the Tickets table, keeping the previous number in
        /// orgTicketNumber.
        /// </summary>
        public override bool CorrectTicketNumber(Int64 i64CurrentSubBatch, String TicketNumber, Int32 DocumentNumber)
        {
            try
            {
                String cmdString = "update Tickets set orgTicketNumber = TicketNumber, TicketNumber = ? where TicketID IN (select TicketID from Tickets where DocumentNumber = " + DocumentNumber + " and SubBatchID = " + i64CurrentSubBatch + ")";
                OdbcCommand cmd = new OdbcCommand(cmdString, ODBCConn);
                cmd.Parameters.Add("@TicketNumber", DbType.AnsiString).Value = TicketNumber;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up the numeric code for a currency and denomination, then stores that code in
        /// Notes.Denomination. When no row matches, ExecuteScalar returns null, the int cast
        /// throws, and the method returns false without updating. The cast also requires the driver
        /// to return Int32.
        /// </summary>
        public override bool CorrectDenomination(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String CurrencyCode, String Denomination)
        {
            try
            {
                // find the code that matches the denomination
                string sql = "select Enumeration from Denominations where CurrencyCode = ? and Denomination = ?";
                OdbcCommand cmd = new OdbcCommand(sql, ODBCConn);
                cmd.Parameters.Add("@CurrencyCode", DbType.AnsiString).Value = CurrencyCode;
                cmd.Parameters.Add("@Denomination", DbType.AnsiString).Value = Denomination;
                int code = (int) cmd.ExecuteScalar();

                // update the notes
                String cmdString = "update Notes set Denomination = '" + code + "' where NoteID IN (select NoteID from Notes where DocumentNumber = " + DocumentNumber + " and SubBatchID = " + i64CurrentSubBatch + ")";
                OdbcCommand updateCmd = new OdbcCommand(cmdString, ODBCConn);
                updateCmd.ExecuteNonQuery();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only updates existing note rows; no row is inserted. UserAction is written through
        /// bool.ToString, so the column receives the text True or False.
        /// </summary>
        public override bool InsertSDNotification(Int64 i64CurrentSubBatch, Int32 DocumentNumber, String SDCode, bool UserAction)
        {
            try
            {
                String cmdString = "update Notes set SDCode = ?, UserAction = '" + UserAction + "' where DocumentNumber = " + DocumentNumber + " and SubBatchID = " + i64CurrentSubBatch;
                OdbcCommand cmd = new OdbcCommand(cmdString, ODBCConn);
                cmd.Parameters.Add("@SDCode", DbType.AnsiString).Value = SDCode;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses with the current culture and rewrites the value in the yyyy-MM-dd HH:mm:ss form
        /// the SQL uses. Null or unparseable input returns an empty string. The batch and sub-batch
        /// methods treat an empty end time as no end time, but still insert an empty start time.
        /// </summary>
        private String TransformDate(String sDate)
        {
            try
            {
                sDate = DateTime.Parse(sDate).ToString("yyyy-MM-dd HH:mm:ss");
                return sDate;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns null when no row exists, because ExecuteScalar gives null and the cast keeps it.
        /// A NULL Value comes back as DBNull and fails the cast; that and any other error return an
        /// empty string.
        /// </summary>
        public override String GetConfigurationValue(String Parameter)
        {
            try
            {
                String s = "Select Value from Configuration where Parameter = ?";

                OdbcCommand findvaluecmd = new OdbcCommand(s, ODBCConn);
                findvaluecmd.Parameters.Add("@Parameter", DbType.AnsiString).Value = Parameter;
                return (String)findvaluecmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// The unboxing cast succeeds only when the driver returns the count as Int32. Any other
        /// type, or an error, returns 0.
        /// </summary>
        public override int GetDeviceCount()
        {
            try
            {
                String s = "Select count(DeviceID) from Device";

                OdbcCommand getDeviceCountCmd = new OdbcCommand(s, ODBCConn);
                return (int)getDeviceCountCmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts the parameter when the lookup returns null and updates it otherwise. A row whose
        /// Value is NULL returns DBNull rather than null, so it is updated, not duplicated.
        /// </summary>
        public override Boolean SetConfigurationValue(String Parameter, String value)
        {
            try
            {
                String s = "Select value from Configuration where Parameter = ?";

                OdbcCommand findvaluecmd = new OdbcCommand(s, ODBCConn);
                findvaluecmd.Parameters.Add("@Parameter", DbType.AnsiString).Value = Parameter;
                if (findvaluecmd.ExecuteScalar() == null)
                {
                    // There is no column list, so this depends on Configuration having exactly two
                    // columns: parameter and then value.
                    s = "insert into Configuration values(?, ?)";
                    findvaluecmd = new OdbcCommand(s, ODBCConn);
                    findvaluecmd.Parameters.Add("@Parameter", DbType.AnsiString).Value = Parameter;
                    findvaluecmd.Parameters.Add("@Value", DbType.AnsiString).Value = value;
                    findvaluecmd.ExecuteNonQuery();
                }
                else
                {
                    // The ? order here is value then parameter, which the Add calls below follow.
                    s = "update Configuration set Value = ? where Parameter = ?";
                    findvaluecmd = new OdbcCommand(s, ODBCConn);
                    findvaluecmd.Parameters.Add("@Value", DbType.AnsiString).Value = value;
                    findvaluecmd.Parameters.Add("@Parameter", DbType.AnsiString).Value = Parameter;
                    findvaluecmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the folder &lt;base&gt;\DeviceID\BatchNumber\SubBatchNumber\ and checks that it
        /// and the file stay under the base. It creates the folder if needed, writes the image and
        /// records it with InsertImage. Example: base D:\img, IDs D1, B7 and S2, file F1, JPEG
        /// gives D:\img\D1\B7\S2\F1.jpg and a URL ending D1/B7/S2/F1.jpg. Returns the ImageID, or 0
        /// on any failure.
        /// </summary>
        public override Int64 WriteCompleteImageRecord(Int32 height, Int32 width, MemoryStream ms, String filetype, String DeviceID, String BatchNumber, String SubBatchNumber, String FileName)
        {
            String finalpath = sDocumentStorageDirPath;
            try
            {
                // The URL uses forward slashes and assumes the reference path already ends with a
                // separator; nothing is added here.
                String urlpath = sDocumentReferencePath + DeviceID + "/" + BatchNumber + "/" + SubBatchNumber + "/";

                // Without the trailing backslash, the device ID would be joined straight onto the
                // last folder name.
                if (!finalpath.EndsWith("\\"))
                    finalpath += "\\";
                String basepath = finalpath;
                finalpath += DeviceID + "\\" + BatchNumber + "\\" + SubBatchNumber + "\\";

                // Returns 0 before touching the disk when the IDs or file name resolve outside the
                // base, for example a BatchNumber of ..\..\x. The second check requires the file
                // to stay inside the sub-batch folder.
                if (!IsPathWithin(basepath, finalpath) || !IsPathWithin(finalpath, Path.Combine(finalpath, FileName)))
                    return 0;

                // This impersonation covers only the folder check and creation; WriteImageFile
                // starts its own.
                CaUserImpersonation user = new CaUserImpersonation();
                if (user.ImpersonationRequired)
                    user.BeginImpersonation();

                try
                {
                    if (!System.IO.Directory.Exists(finalpath))
                    {

                        FlexLog.WriteLine("Creating " + finalpath, FlexLog.LogLevel.INFO, DeviceID);
                        System.IO.Directory.CreateDirectory(finalpath);
                    }
                }
                finally
                {
                    // ended also when the folder cannot be made
                    if (user.ImpersonationRequired)
                        user.EndImpersonation();
                }

                FlexLog.WriteLine("Writing file to disk", FlexLog.LogLevel.CREATION, DeviceID);
                // WriteImageFile appends the extension itself and returns it, or returns null when
                // nothing was written.
                String fileExtension = WriteImageFile(ms, Path.Combine(finalpath, FileName), filetype);

                // These lines run before the null check; concatenating null just leaves FileName,
                // so they cannot throw, and the check below then returns 0.
                finalpath = Path.Combine(finalpath, FileName + fileExtension);
                urlpath = urlpath + FileName + fileExtension;

                if (fileExtension == null)
                    return 0;
                else
                {
                    FlexLog.WriteLine("Image file written or moved! inserting image", FlexLog.LogLevel.CREATION, DeviceID);
                    // InsertImage returns 0 on failure, and that 0 is passed through as this
                    // method's result.
                    return InsertImage(height, width, finalpath, urlpath);
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Resolves both paths to full form and adds a separator to the base, so C:\img\ does not
        /// accept C:\img2\x. The comparison ignores case.
        /// </summary>
        private static bool IsPathWithin(String basePath, String path)
        {
            String fullBase = Path.GetFullPath(basePath);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decodes the stream into an Image and saves it as a JPEG or a CCITT Group 4 compressed
        /// TIFF, depending on GetImageFileFormat(filetype). Returns the extension it appended, null
        /// when the format matches neither, or null on any failure. The image is disposed in all
        /// cases.
        /// </summary>
        private String WriteImageFile(MemoryStream ms, string sFinalFilePath, String filetype)
        {
            String extensionString = null;
            Image myPicture = null;
            CaUserImpersonation user = null;

            try
            {
                myPicture = Image.FromStream(ms);
                
                user = new CaUserImpersonation();

                if (user.ImpersonationRequired)
                    user.BeginImpersonation();

                // The two format checks are independent ifs. When neither matches, nothing is
                // saved and extensionString stays null.
                if (GetImageFileFormat(filetype) == "JPEG")
                {
                    myPicture.Save(sFinalFilePath + @".jpg", ImageFormat.Jpeg);
                    extensionString = ".jpg";
                }
                if (GetImageFileFormat(filetype) == "G4TIFF")
                {
                    // Saving with compression parameters needs an explicit encoder, so the TIFF
                    // codec is looked up by MIME type.
                    ImageCodecInfo myCodeTiff = GetCodec("image/tiff");
                    System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Compression;
                    EncoderParameters myEncoderParameters = new EncoderParameters();
                    myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, (Int64)EncoderValue.CompressionCCITT4);
                    myPicture.Save(sFinalFilePath + @".tif", myCodeTiff, myEncoderParameters);
                    extensionString = ".tif";
                }

                // This ends the impersonation on the success path; the catch ends it on failure.
                if (user.ImpersonationRequired)
                    user.EndImpersonation();

                return extensionString;
            }
            catch (Exception e)
            {
                // Every failure, including an unreadable stream, is logged and reported as null.
                // Callers see this only as "no file written". A failed save still ends the
                // impersonation.
                if (user != null && user.ImpersonationRequired)
                    user.EndImpersonation();
                FlexLog.WriteLine("Error writing to image file " + e.Message, FlexLog.LogLevel.NONE, "IMSODBCDB2");
                return null;
            }
            finally
            {
                // The finally runs after the return value is chosen, so the decoded image is
                // released on both the success and the failure path.
                if (myPicture != null)
                    myPicture.Dispose();
            }
        }
    }
}
