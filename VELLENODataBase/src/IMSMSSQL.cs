using System;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.IO;
using System.Text;

using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;

using VELLENOCommon;

namespace VELLENODataBase
{
	/// <summary>
	/// Microsoft SQL Server implementation of VELLENODatabase.
	/// </summary>
	public class IMSMSSQL : VELLENODatabase
	{
        #region VELLENODatabase Members

        private SqlConnection sqlConn;

        private static object ParameterValue(string value)
        {
            return value ?? string.Empty;
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && !full.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                && string.Equals(full + Path.DirectorySeparatorChar, root, StringComparison.OrdinalIgnoreCase))
                return true;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Connected
        {
            get
            {
                if (sqlConn.State != System.Data.ConnectionState.Open)
                    return false;
                else
                    return true;
            }
        }

        public override bool Connect(string ConnectionString)
        {
            try
            {
                sqlConn = new SqlConnection(ConnectionString);
                sqlConn.Open();
                RetrieveDocumentStorageDirPath();
                RetrieveDocumentReferencePath();
                return true;
            }
            catch
            {
                return false;
            }
        }

        ~IMSMSSQL()
        {
            try
            {
                sqlConn.Close();
            }
            catch
            {
            }
        }

        public override void Disconnect()
        {
            sqlConn.Close();
        }

        public override bool FindDevice(string DeviceID)
        {
            try
            {
                SqlDataAdapter daMaster = new SqlDataAdapter("Select DeviceID from device where deviceID = @DeviceID", sqlConn);
                daMaster.SelectCommand.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                DataSet dsMaster = new DataSet();
                daMaster.Fill(dsMaster, "device");

                if (1 <= dsMaster.Tables[0].Rows.Count)
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }

        public override bool SetDeviceInfo(bool DevicePresentInDatabase, string DeviceID, string DeviceType, long i64CurrentBatch, DateTime SignedOn, DateTime SignedOff)
        {
            try
            {
                String str;
                SqlCommand sqlComm;

                // Update the device parameters
                if (DevicePresentInDatabase)
                {

                    if (SignedOff.Year == 1)
                        SignedOff = SignedOff.AddYears(1999);

                    // Update check entry
                    str = "Update device set Lastbatch = '" + i64CurrentBatch + "', DeviceType = @DeviceType, "
                    + "SignedOnDate = @SignedOn, SignedOffDate = @SignedOff where DeviceID = @DeviceID";

                    sqlComm = new SqlCommand(str, sqlConn);
                    sqlComm.Parameters.AddWithValue("@SignedOn", SignedOn);
                    sqlComm.Parameters.AddWithValue("@SignedOff", SignedOff);
                    sqlComm.Parameters.AddWithValue("@DeviceType", ParameterValue(DeviceType));
                    sqlComm.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                    sqlComm.ExecuteNonQuery();

                    return true;
                }
                // insert the Device details in the devicetable
                else
                {
                    str = "insert into device (DeviceType, DeviceID, displaytype) values (@DeviceType, @DeviceID, 'iFX')";

                    SqlCommand cmdDevice = new SqlCommand(str, sqlConn);
                    cmdDevice.Parameters.AddWithValue("@DeviceType", ParameterValue(DeviceType));
                    cmdDevice.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                    cmdDevice.ExecuteNonQuery();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override long FindBatch(string DeviceID, string BatchNumber, string BatchStartTime)
        {
            try
            {
                SqlDataAdapter daMaster = new SqlDataAdapter("Select top 1 BatchID from Batch where deviceID = @DeviceID and BatchNumber = @BatchNumber and StartTime = @StartTime order by BatchID desc", sqlConn);
                daMaster.SelectCommand.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                daMaster.SelectCommand.Parameters.AddWithValue("@BatchNumber", ParameterValue(BatchNumber));
                daMaster.SelectCommand.Parameters.AddWithValue("@StartTime", ParameterValue(BatchStartTime));
                DataSet dsMaster = new DataSet();
                daMaster.Fill(dsMaster, "Batch");
                return long.Parse(dsMaster.Tables[0].Rows[0].ItemArray.GetValue(dsMaster.Tables[0].Columns.IndexOf("BatchID")).ToString());
            }
#if DEBUG
            catch (Exception e)
            {
                FlexLog.WriteLine("Exception caught during FindBatch()", FlexLog.LogLevel.STATUS, DeviceID);
                FlexLog.WriteLine(e.ToString(), FlexLog.LogLevel.STATUS, DeviceID);
                return 0;
            }
#else   
            catch
            {
                return 0;
            }
#endif
        }

        public override long SetBatchInfo(string DeviceID, long i64CurrentBatch, string BatchNumber, string BatchStartTime, 
            string BatchEndTime, string BatchSubBatchCount, string[] BatchTextField)
        {
            try
            {

                StringBuilder strQuery;
                // Update the Batch parameters
                if (i64CurrentBatch != 0)
                {
                    // Update batch entry
                    strQuery = new StringBuilder("Update Batch set LastUpdate = '" + System.DateTime.Now.ToString(new CultureInfo("en-US")) + "'");

                    if (BatchEndTime != null)
                        strQuery.Append(", endtime = @EndTime");

                    if (BatchSubBatchCount != null)
                        strQuery.Append(", SubBatchCount = @SubBatchCount");

                    strQuery.Append(" where BatchID = " + i64CurrentBatch);

                    FlexLog.WriteLine(strQuery.ToString(), FlexLog.LogLevel.STATUS, "Database IMSMSSQL");

                    SqlCommand cmdBatch = new SqlCommand(strQuery.ToString(), sqlConn);
                    if (BatchEndTime != null)
                        cmdBatch.Parameters.AddWithValue("@EndTime", BatchEndTime);
                    if (BatchSubBatchCount != null)
                        cmdBatch.Parameters.AddWithValue("@SubBatchCount", BatchSubBatchCount);

                    cmdBatch.ExecuteNonQuery();
                    return i64CurrentBatch;
                }
                // insert the batch details in the batchtable
                else
                {
                    strQuery = new StringBuilder("insert into batch (DeviceID, BatchNumber, StartTime");

                    if (BatchSubBatchCount != null)
                        strQuery.Append(", SubBatchCount");
                    if (BatchTextField[0] != null)
                        strQuery.Append(", TextFieldA");
                    if (BatchTextField[1] != null)
                        strQuery.Append(", TextFieldB");
                    if (BatchTextField[2] != null)
                        strQuery.Append(", TextFieldC");
                    if (BatchTextField[3] != null)
                        strQuery.Append(", TextFieldD");
                    if (BatchTextField[4] != null)
                        strQuery.Append(", TextFieldE");
                    if (BatchTextField[5] != null)
                        strQuery.Append(", TextFieldF");


                    strQuery.Append(") values (@DeviceID, @BatchNumber, @StartTime");

                    if (BatchSubBatchCount != null)
                        strQuery.Append(", @SubBatchCount");
                    if (BatchTextField[0] != null)
                        strQuery.Append(", @TextFieldA");
                    if (BatchTextField[1] != null)
                        strQuery.Append(", @TextFieldB");
                    if (BatchTextField[2] != null)
                        strQuery.Append(", @TextFieldC");
                    if (BatchTextField[3] != null)
                        strQuery.Append(", @TextFieldD");
                    if (BatchTextField[4] != null)
                        strQuery.Append(", @TextFieldE");
                    if (BatchTextField[5] != null)
                        strQuery.Append(", @TextFieldF");

                    strQuery.Append(") select scope_identity()");

                    FlexLog.WriteLine(strQuery.ToString(), FlexLog.LogLevel.STATUS, "Database IMSMSSQL");

                    SqlDataAdapter cmdBatch = new SqlDataAdapter(strQuery.ToString(), sqlConn);
                    cmdBatch.SelectCommand.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                    cmdBatch.SelectCommand.Parameters.AddWithValue("@BatchNumber", ParameterValue(BatchNumber));
                    cmdBatch.SelectCommand.Parameters.AddWithValue("@StartTime", ParameterValue(BatchStartTime));
                    if (BatchSubBatchCount != null)
                        cmdBatch.SelectCommand.Parameters.AddWithValue("@SubBatchCount", BatchSubBatchCount);
                    for (int i = 0; i < 6; i++)
                    {
                        if (BatchTextField[i] != null)
                            cmdBatch.SelectCommand.Parameters.AddWithValue("@TextField" + "ABCDEF"[i], BatchTextField[i]);
                    }
                    DataSet dsField = new DataSet();

                    cmdBatch.Fill(dsField, "Batch");

                    FlexLog.WriteLine("Batch Inserted BatchID = " +
                        dsField.Tables[0].Rows[0].ItemArray[0].ToString(), FlexLog.LogLevel.STATUS, "IMSMSSQL");

                    return long.Parse(dsField.Tables[0].Rows[0].ItemArray[0].ToString());
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public override long FindSubBatch(string DeviceID, string SubBatchNumber, long i64CurrentBatch)
        {
            try
            {
                SqlDataAdapter daMaster = new SqlDataAdapter("Select top 1 SubBatchID from SubBatch where deviceID = @DeviceID and SubBatchNumber = @SubBatchNumber and BatchID = '" + i64CurrentBatch + "' order by SubBatchID desc   ", sqlConn);
                daMaster.SelectCommand.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                daMaster.SelectCommand.Parameters.AddWithValue("@SubBatchNumber", ParameterValue(SubBatchNumber));
                DataSet dsMaster = new DataSet();
                daMaster.Fill(dsMaster, "Batch");
                return long.Parse(dsMaster.Tables[0].Rows[0].ItemArray.GetValue(dsMaster.Tables[0].Columns.IndexOf("SubBatchID")).ToString());
            }
            catch
            {
                return 0;
            }
        }

        public override long SetSubBatchInfo(string DeviceID, long i64CurrentBatch, long i64CurrentSubBatch, 
            string SubBatchNumber, string SubBatchStartTime, string SubBatchEndTime, 
            string SubBatchDocumentCount, string[] SubBatchTextField)
        {
            try
            {

                StringBuilder strQuery;
                if (i64CurrentSubBatch > 0)
                {
                    // Update batch entry
                    strQuery = new StringBuilder("Update SubBatch set LastUpdate = '" + System.DateTime.Now.ToString(new CultureInfo("en-US")) + "'");

                    if (SubBatchEndTime != null)
                        strQuery.Append(", endtime = @EndTime");

                    if (SubBatchDocumentCount != null)
                        strQuery.Append(", DocumentCount = @DocumentCount");

                    strQuery.Append(" where SubBatchID = " + i64CurrentSubBatch);

                    FlexLog.WriteLine(strQuery.ToString(), FlexLog.LogLevel.STATUS, "Database IMSMSSQL");

                    SqlCommand cmdSubBatch = new SqlCommand(strQuery.ToString(), sqlConn);
                    if (SubBatchEndTime != null)
                        cmdSubBatch.Parameters.AddWithValue("@EndTime", SubBatchEndTime);
                    if (SubBatchDocumentCount != null)
                        cmdSubBatch.Parameters.AddWithValue("@DocumentCount", SubBatchDocumentCount);

                    cmdSubBatch.ExecuteNonQuery();
                    return i64CurrentSubBatch;
                }
                else
                {
                    strQuery = new StringBuilder("insert into subbatch (DeviceID, SubBatchNumber, StartTime");

                    if (SubBatchDocumentCount != null)
                        strQuery.Append(", DocumentCount");
                    if (SubBatchTextField[0] != null)
                        strQuery.Append(", TextFieldA");
                    if (SubBatchTextField[1] != null)
                        strQuery.Append(", TextFieldB");
                    if (SubBatchTextField[2] != null)
                        strQuery.Append(", TextFieldC");
                    if (SubBatchTextField[3] != null)
                        strQuery.Append(", TextFieldD");
                    if (SubBatchTextField[4] != null)
                        strQuery.Append(", TextFieldE");
                    if (SubBatchTextField[5] != null)
                        strQuery.Append(", TextFieldF");

                    if (i64CurrentBatch != 0)
                        strQuery.Append(", BatchId");

                    strQuery.Append(") values (@DeviceID, @SubBatchNumber, @StartTime");

                    if (SubBatchDocumentCount != null)
                        strQuery.Append(", @DocumentCount");
                    if (SubBatchTextField[0] != null)    
                        strQuery.Append(", @TextFieldA");
                    if (SubBatchTextField[1] != null)    
                        strQuery.Append(", @TextFieldB");
                    if (SubBatchTextField[2] != null)    
                        strQuery.Append(", @TextFieldC");
                    if (SubBatchTextField[3] != null)    
                        strQuery.Append(", @TextFieldD");
                    if (SubBatchTextField[4] != null)    
                        strQuery.Append(", @TextFieldE");
                    if (SubBatchTextField[5] != null)    
                        strQuery.Append(", @TextFieldF");

                    if (i64CurrentBatch != 0)
                        strQuery.Append(", '" + i64CurrentBatch + "'");

                    strQuery.Append(") select scope_identity() ");

                    FlexLog.WriteLine(strQuery.ToString(), FlexLog.LogLevel.STATUS, "Database IMSMSSQL");

                    SqlDataAdapter cmdSubBatch = new SqlDataAdapter(strQuery.ToString(), sqlConn);
                    cmdSubBatch.SelectCommand.Parameters.AddWithValue("@DeviceID", ParameterValue(DeviceID));
                    cmdSubBatch.SelectCommand.Parameters.AddWithValue("@SubBatchNumber", ParameterValue(SubBatchNumber));
                    cmdSubBatch.SelectCommand.Parameters.AddWithValue("@StartTime", ParameterValue(SubBatchStartTime));
                    if (SubBatchDocumentCount != null)
                        cmdSubBatch.SelectCommand.Parameters.AddWithValue("@DocumentCount", SubBatchDocumentCount);
                    for (int i = 0; i < 6; i++)
                    {
                        if (SubBatchTextField[i] != null)
                            cmdSubBatch.SelectCommand.Parameters.AddWithValue("@TextField" + "ABCDEF"[i], SubBatchTextField[i]);
                    }
                    DataSet dsField = new DataSet();

                    cmdSubBatch.Fill(dsField, "SubBatch");

                    return long.Parse(dsField.Tables[0].Rows[0].ItemArray[0].ToString());
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Inserts a new row in the Images table and returns the image id.
        /// </summary>
        /// <returns>ImageID of the image saved.</returns>
        public override long InsertImage(int height, int width, string sFinalFilePath, string sReferencePath)
        {
            try
            {
                SqlCommand cmdImage = new SqlCommand("Insert into Images (ImageHeight, " +
                    "ImageWidth, ImageFilePath, ImageFileUrl) Values(@Height, @Width, @ImagePath, @ImageUrl)" +
                    "select scope_identity()", sqlConn);

                cmdImage.Parameters.Add("@Width", SqlDbType.Int).Value = width;
                cmdImage.Parameters.Add("@Height", SqlDbType.Int).Value = height;
                cmdImage.Parameters.Add("@ImagePath", SqlDbType.NVarChar, 255).Value = sFinalFilePath;
                cmdImage.Parameters.Add("@ImageURL", SqlDbType.NVarChar, 255).Value = sReferencePath;

                DataSet dsImageField = new DataSet();

                SqlDataReader rs = cmdImage.ExecuteReader();

                rs.Read();

                String d = rs[0].ToString();
                rs.Close();

                return long.Parse(d); 
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// Inserts a new row in the Notes table and returns the note id
        /// </summary>
        /// <returns>NoteID of the note inserted.</returns>
        public override long InsertNote(string Currency, long NoteID, long i64FrontImageID, long i64RearImageID, 
            long i64CurrentSubBatch, string SerialNumber, string Denomination, int SequenceNumber, int Series)
        {
            if (NoteID == -1)
            {
                try
                {
                    SqlCommand cmdNote;

                    if (i64RearImageID == 0)
                        cmdNote = new SqlCommand("insert into notes (Denomination, SerialNumber, ImageID, " +
                            "SubBatchID, CurrencyCode, DocumentNumber, Series) " +
                            "values (@Denomination, @SerialNumber, @ImageID, @SubBatchID, @CurrencyCode, @DocumentNumber, " +
                            "@Series)select scope_identity()", sqlConn);
                    else
                    {
                        cmdNote = new SqlCommand("insert into notes (Denomination, SerialNumber, ImageID, " +
                            "SubBatchID, CurrencyCode, DocumentNumber, Series, BackImageID) " +
                            "values (@Denomination, @SerialNumber, @ImageID, @SubBatchID, @CurrencyCode, @DocumentNumber, " +
                            "@Series, @BackImageID)select scope_identity()", sqlConn);
                        cmdNote.Parameters.Add("@BackImageID", SqlDbType.BigInt).Value = i64RearImageID;
                    }

                    cmdNote.Parameters.Add("@Denomination", SqlDbType.NChar, 10).Value = Denomination;
                    cmdNote.Parameters.Add("@SerialNumber", SqlDbType.NVarChar, 255).Value = SerialNumber;
                    if (i64FrontImageID == 0)
                        cmdNote.Parameters.Add("@ImageID", SqlDbType.BigInt).Value = i64RearImageID;
                    else
                        cmdNote.Parameters.Add("@ImageID", SqlDbType.BigInt).Value = i64FrontImageID;
                    cmdNote.Parameters.Add("@SubBatchID", SqlDbType.BigInt).Value = i64CurrentSubBatch;
                    cmdNote.Parameters.Add("@DocumentNumber", SqlDbType.Int).Value = SequenceNumber;
                    cmdNote.Parameters.Add("@Series", SqlDbType.Int).Value = Series;
                    cmdNote.Parameters.Add("@CurrencyCode", SqlDbType.NVarChar, 5).Value = Currency;

                    SqlDataReader rs = cmdNote.ExecuteReader();

                    rs.Read();
                    String d = rs[0].ToString();
                    rs.Close();

                    return long.Parse(d);
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                try
                {
                    string strQuery;
                    if (i64FrontImageID != 0)
                        strQuery = "update Notes set Denomination = @Denomination, SerialNumber = @SerialNumber"
                            + ", ImageID = " + i64FrontImageID + ", CurrencyCode = @CurrencyCode, Series = " + Series
                            + " where DocumentNumber = " + SequenceNumber
                            + " and NoteID = " + NoteID + ";";
                    else
                        strQuery = "update Notes set BackImageID = " + i64RearImageID
                            + " where DocumentNumber = " + SequenceNumber + " and NoteID = " + NoteID + ";";

                    SqlCommand cmdNote = new SqlCommand(strQuery, sqlConn);
                    if (i64FrontImageID != 0)
                    {
                        cmdNote.Parameters.AddWithValue("@Denomination", ParameterValue(Denomination));
                        cmdNote.Parameters.AddWithValue("@SerialNumber", ParameterValue(SerialNumber));
                        cmdNote.Parameters.AddWithValue("@CurrencyCode", ParameterValue(Currency));
                    }

                    cmdNote.ExecuteNonQuery();

                    return NoteID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Inserts a new row in the Checks table and returns the check id.
        /// </summary>
        /// <param name="MicrNumber"> the Micr number is passed as the parameter.</param>
        /// <param name="frontImageId">the insert image method is called to insert the front image and its id is 
        ///                            passed as the parameter.</param>
        /// <param name="backImageId">the insert image method is called to insert the back image and its id is 
        ///                           passed as the parameter.</param>
        /// <returns>the check id of the inserted check.</returns>
        public override long InsertCheck(string MicrNumber, long CheckID, long i64FrontImageID, long i64RearImageID, 
            long i64CurrentSubBatch, int SequenceNumber, string Currency, float amount, bool modified)
        {
            if (CheckID == -1)
            {
                try
                {
                    if (0 == i64FrontImageID)
                        i64FrontImageID = i64RearImageID;

                    SqlCommand cmdCheck;

                    if (i64RearImageID == 0)
                        cmdCheck = new SqlCommand("insert into Checks (Micr#, FrontImageID, " +
                            "SubBatchID, CurrencyCode, DocumentNumber, value, modified) values (@Micr#, " +
                            "@FrontImageID, @SubBatchID, @CurrencyCode, @DocumentNumber, @Value, @Modified)" +
                            "select scope_identity()", sqlConn);
                    else
                    {
                        cmdCheck = new SqlCommand("insert into Checks (Micr#, FrontImageID, BackImageID, " +
                        "SubBatchID, CurrencyCode, DocumentNumber, value, modified) values (@Micr#, " +
                        "@FrontImageID, @BackImageID, @SubBatchID, @CurrencyCode, @DocumentNumber, @Value, @Modified)" +
                        "select scope_identity()", sqlConn);
                        cmdCheck.Parameters.Add("@BackImageID", SqlDbType.BigInt).Value = i64RearImageID;
                    }

                    cmdCheck.Parameters.Add("@Micr#", SqlDbType.NVarChar, 255).Value = MicrNumber;
                    cmdCheck.Parameters.Add("@FrontImageID", SqlDbType.BigInt).Value = i64FrontImageID;
                    cmdCheck.Parameters.Add("@SubBatchID", SqlDbType.BigInt).Value = i64CurrentSubBatch;
                    cmdCheck.Parameters.Add("@DocumentNumber", SqlDbType.Int).Value = SequenceNumber;
                    cmdCheck.Parameters.Add("@CurrencyCode", SqlDbType.NVarChar, 5).Value = Currency;
                    cmdCheck.Parameters.Add("@Value", SqlDbType.Float).Value = amount;
                    cmdCheck.Parameters.Add("@Modified", SqlDbType.Bit, 5).Value = modified;

                    SqlDataReader rs = cmdCheck.ExecuteReader();

                    rs.Read();
                    String d = rs[0].ToString();
                    rs.Close();

                    return long.Parse(d);
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                try
                {
                    string strQuery;

                    if (0 != i64FrontImageID)
                    {
                        strQuery = "update checks set FrontImageID = " + i64FrontImageID + ", Micr# = @MicrNumber" 
                            + " where CheckID = " + CheckID + " and documentnumber = " + SequenceNumber;
                    }
                    else
                    {
                        strQuery = "update checks set BackImageID = " + i64RearImageID + " where CheckID = " + CheckID
                            + " and documentnumber = " + SequenceNumber;
                    }

                    SqlCommand cmdCheck = new SqlCommand(strQuery, sqlConn);
                    if (0 != i64FrontImageID)
                        cmdCheck.Parameters.AddWithValue("@MicrNumber", ParameterValue(MicrNumber));
                    cmdCheck.ExecuteNonQuery();

                    return CheckID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Inserts a new row in the Tickets table and returns the check id.
        /// </summary>
        /// <param name="TicketNumber"> the ticket number id passed as the parameter.</param>
        /// <param name="frontImageId"> insert image method is called to insert the front image and its 
        ///                             id is passed as the parameter.</param>
        /// <param name="backImageId">  the insert image method is called to insert the back image and its id 
        ///                             is passed as parameter.</param>
        /// <returns>TicketID of the inserted check.</returns>
        public override long InsertTicket(string TicketNumber, long TicketID, long i64FrontImageID, long i64RearImageID,
            long i64CurrentSubBatch, int SequenceNumber)
        {
            if (TicketID == -1)
            {
                try
                {
                    if (0 == i64FrontImageID)
                        i64FrontImageID = i64RearImageID;

                    SqlCommand cmdTicket;

                    if (i64RearImageID == 0)
                        cmdTicket = new SqlCommand("insert into tickets (TicketNumber, ImageID, " +
                            "SubBatchID, CurrencyCode, DocumentNumber) values (@TicketNumber, @ImageID, " +
                            "@SubBatchID, 'USD', @DocumentNumber)" +
                            "select scope_identity()", sqlConn);
                    else
                    {
                        cmdTicket = new SqlCommand("insert into tickets (TicketNumber, ImageID, " +
                            "SubBatchID, CurrencyCode, DocumentNumber, BackImageID) values (@TicketNumber, @ImageID, " +
                            "@SubBatchID, 'USD', @DocumentNumber, @BackImageID)" +
                            "select scope_identity()", sqlConn);
                        cmdTicket.Parameters.Add("@BackImageID", SqlDbType.BigInt).Value = i64RearImageID;
                    }

                    cmdTicket.Parameters.Add("@TicketNumber", SqlDbType.NVarChar, 255).Value = TicketNumber;
                    cmdTicket.Parameters.Add("@ImageID", SqlDbType.BigInt).Value = i64FrontImageID;
                    cmdTicket.Parameters.Add("@SubBatchID", SqlDbType.BigInt).Value = i64CurrentSubBatch;
                    cmdTicket.Parameters.Add("@DocumentNumber", SqlDbType.Int).Value = SequenceNumber;

                    SqlDataReader rs = cmdTicket.ExecuteReader();

                    rs.Read();
                    String d = rs[0].ToString();
                    rs.Close();

                    return long.Parse(d);
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                try
                {
                    string strQuery;

                    if (0 != i64FrontImageID)
                    {
                        strQuery = "update Tickets set ImageID = " + i64FrontImageID + ", TicketNumber = @TicketNumber"
                             + " where TicketID = " + TicketID + " and documentnumber = " + SequenceNumber;
                    }
                    else
                    {
                        strQuery = "update Tickets set BackImageID = " + i64RearImageID + " where TicketID = " + TicketID 
                             + " and documentnumber = " + SequenceNumber;
                    }

                    SqlCommand cmdTicket = new SqlCommand(strQuery, sqlConn);
                    if (0 != i64FrontImageID)
                        cmdTicket.Parameters.AddWithValue("@TicketNumber", ParameterValue(TicketNumber));
                    cmdTicket.ExecuteNonQuery();

                    return TicketID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        public override long InsertUnknown(long unknownID, long i64FrontImageID, long i64RearImageID,
            long i64CurrentSubBatch, int SequenceNumber)
        {
            if (unknownID == -1)
            {
                try
                {
                    if (0 == i64FrontImageID)
                        i64FrontImageID = i64RearImageID;
                    
                    SqlCommand cmdUnknown;

                    if (i64RearImageID == 0)
                        cmdUnknown = new SqlCommand("insert into UnknownDocs (ImageID, " +
                            "SubBatchID, DocumentNumber) values (@ImageID, " +
                            "@SubBatchID, @DocumentNumber)" +
                            "select scope_identity()", sqlConn);
                    else
                    {
                        cmdUnknown = new SqlCommand("insert into UnknownDocs (ImageID, " +
                            "SubBatchID, DocumentNumber, BackImageID) values (@ImageID, " +
                            "@SubBatchID, @DocumentNumber, @BackImageID)" +
                            "select scope_identity()", sqlConn);
                        cmdUnknown.Parameters.Add("@BackImageID", SqlDbType.BigInt).Value = i64RearImageID;
                    }

                    cmdUnknown.Parameters.Add("@ImageID", SqlDbType.BigInt).Value = i64FrontImageID;
                    cmdUnknown.Parameters.Add("@SubBatchID", SqlDbType.BigInt).Value = i64CurrentSubBatch;
                    cmdUnknown.Parameters.Add("@DocumentNumber", SqlDbType.Int).Value = SequenceNumber;

                    SqlDataReader rs = cmdUnknown.ExecuteReader();

                    rs.Read();
                    String d = rs[0].ToString();
                    rs.Close();

                    return long.Parse(d);
                }
                catch
                {
                    return -1;
                }
            }
            else
            {
                try
                {
                    string strQuery;

                    if (0 != i64FrontImageID)
                    {
                        strQuery = "update UnknownDocs set ImageID = " + i64FrontImageID + " where UnknownDocsID = " + unknownID
                             + " and documentnumber = " + SequenceNumber;
                    }
                    else
                    {
                        strQuery = "update UnknownDocs set BackImageID = " + i64RearImageID + " where UnknownDocsID = " + unknownID
                             + " and documentnumber = " + SequenceNumber;
                    }

                    SqlCommand cmdUnknown = new SqlCommand(strQuery, sqlConn);
                    cmdUnknown.ExecuteNonQuery();

                    return unknownID;
                }
                catch
                {
                    return -1;
                }
            }
        }

        public override bool SetNoteValid(long i64CurrentSubBatch, int DocumentNumber, string serialNumber)
        {
            int rowCount = 0;

            try
            {
                SqlCommand cmdNote = new SqlCommand("update Notes set Valid = 1 where SubBatchID = '"
                        + i64CurrentSubBatch + "' and documentnumber = '" + DocumentNumber + "'", sqlConn);
                cmdNote.ExecuteNonQuery();
                rowCount = cmdNote.ExecuteNonQuery();

                if (rowCount == 0)
                {
                    cmdNote = new SqlCommand("update Checks set Valid = 1 where SubBatchID = '"
                        + i64CurrentSubBatch + "' and documentnumber = '" + DocumentNumber + "'", sqlConn);
                    cmdNote.ExecuteNonQuery();
                    rowCount = cmdNote.ExecuteNonQuery();
                }

                if (rowCount == 0)
                {
                    cmdNote = new SqlCommand("update Tickets set Valid = 1 where SubBatchID = '"
                        + i64CurrentSubBatch + "' and documentnumber = '" + DocumentNumber + "'", sqlConn);
                    cmdNote.ExecuteNonQuery();
                    rowCount = cmdNote.ExecuteNonQuery();
                }

                if (rowCount == 0)
                {
                    cmdNote = new SqlCommand("update Documents set Valid = 1 where SubBatchID = '"
                        + i64CurrentSubBatch + "' and documentnumber = '" + DocumentNumber + "'", sqlConn);
                    cmdNote.ExecuteNonQuery();
                    rowCount = cmdNote.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {

            }
            try
            {
                if (rowCount == 0)
                {
                    SqlCommand cmdNote;
                    if (serialNumber != null)
                    {
                        cmdNote = new SqlCommand("INSERT INTO [MissingDocuments] ([SubBatchID], [DocumentNumber], [SerialNumber]) VALUES ('"
                            + i64CurrentSubBatch + "', '" + DocumentNumber + "', @SerialNumber)", sqlConn);
                        cmdNote.Parameters.AddWithValue("@SerialNumber", serialNumber);
                    }
                    else
                    {
                        cmdNote = new SqlCommand("INSERT INTO [MissingDocuments] ([SubBatchID], [DocumentNumber]) VALUES ('"
                            + i64CurrentSubBatch + "', '" + DocumentNumber + "')", sqlConn);
                    }
                    cmdNote.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool SetSerialNumber(long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
        {
            try
            {
                SqlCommand cmdNote = new SqlCommand("SELECT [SerialNumber] FROM [Notes] WHERE [SubBatchID] = '"
                        + i64CurrentSubBatch + "' AND [DocumentNumber] = '" + DocumentNumber + "'", sqlConn);
                string documentSerialNumber = (string)cmdNote.ExecuteScalar();

                if (documentSerialNumber != SerialNumber)
                {
                    cmdNote = new SqlCommand("UPDATE [Notes] SET [SerialNumber] = @SerialNumber"
                            + ", [OrgSerialNumber] = @OrgSerialNumber"
                            + " WHERE [SubBatchID] = '" + i64CurrentSubBatch + "' AND [DocumentNumber] = '" + DocumentNumber + "'", sqlConn);
                    cmdNote.Parameters.AddWithValue("@SerialNumber", ParameterValue(SerialNumber));
                    cmdNote.Parameters.AddWithValue("@OrgSerialNumber", ParameterValue(documentSerialNumber));
                    cmdNote.ExecuteNonQuery();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CorrectNoteSerialNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber)
        {
            try
            {
                string n = "update notes " +
                            "set orgserialnumber = serialnumber, " +
                            "serialnumber = @SerialNumber " + 
                            "where noteID IN (select noteID from notes " +
                            "where documentnumber = " + DocumentNumber +
                            " and SubBatchID = " + i64CurrentSubBatch + ")";
                SqlCommand cmdNote = new SqlCommand(n, sqlConn);
                cmdNote.Parameters.AddWithValue("@SerialNumber", ParameterValue(SerialNumber));
                cmdNote.ExecuteNonQuery();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CorrectCheckMicrNumber(long i64CurrentSubBatch, string SerialNumber, int DocumentNumber)
        {
            try
            {
                string n = "update checks " +
                            "set orgMicr# = micr#, " +
                            "micr# = @MicrNumber " + 
                            "where CheckID IN (select CheckID from checks " +
                            "where documentnumber = " + DocumentNumber +
                            " and SubBatchID = " + i64CurrentSubBatch + ")";
                SqlCommand cmdNote = new SqlCommand(n, sqlConn);
                cmdNote.Parameters.AddWithValue("@MicrNumber", ParameterValue(SerialNumber));
                cmdNote.ExecuteNonQuery();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CorrectTicketNumber(long i64CurrentSubBatch, string TicketNumber, int DocumentNumber)
        {
            try
            {
                string n = "update Tickets " +
                            "set orgTicketNumber = TicketNumber, " +
                            "TicketNumber = @TicketNumber " + 
                            "where TicketID IN (select TicketID from Tickets " +
                            "where DocumentNumber = " + DocumentNumber +
                            " and SubBatchID = " + i64CurrentSubBatch + ")";
                SqlCommand cmdNote = new SqlCommand(n, sqlConn);
                cmdNote.Parameters.AddWithValue("@TicketNumber", ParameterValue(TicketNumber));
                cmdNote.ExecuteNonQuery();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool CorrectDenomination(long i64CurrentSubBatch, int DocumentNumber, string CurrencyCode, string Denomination)
        {
            SqlDataReader rs = null;
            try
            {
                // Find the Unknown mapping for the document
                string n = "select ImageID, BackImageID, SubBatchID, DocumentNumber " +
                        "from UnknownDocs where SubBatchID = " + i64CurrentSubBatch + " and DocumentNumber = " + DocumentNumber;

                SqlCommand cmdNote = new SqlCommand(n, sqlConn);
                rs = cmdNote.ExecuteReader();
                int iFrontOrdinal = rs.GetOrdinal("ImageID");
                int iRearOrdinal = rs.GetOrdinal("BackImageID");
                int iSubBatchOrdinal = rs.GetOrdinal("SubBatchID");
                int iDocNumberOrdinal = rs.GetOrdinal("DocumentNumber");

                rs.Read();

                long imageID = 0;
                long backImageID = 0;
                if (!rs.IsDBNull(iFrontOrdinal))
                    imageID = rs.GetInt64(iFrontOrdinal);
                if (!rs.IsDBNull(iRearOrdinal))
                    backImageID = rs.GetInt64(iRearOrdinal);
                long iSubBatchID = rs.GetInt64(iSubBatchOrdinal);
                int iDocumentNumber = rs.GetInt32(iDocNumberOrdinal);
                rs.Close();
                
                if (Denomination.Equals("0"))
                {
                    long checkID;

                    checkID = InsertTicket("UNKNOWN", -1, imageID, 0, iSubBatchID, iDocumentNumber);
                    InsertTicket("UNKNOWN", checkID, 0, backImageID, iSubBatchID, iDocumentNumber);
                }
                else
                {
                    int enumeration;

                    string c = "select enumeration from denominations where currencycode = @CurrencyCode" + 
                        " and denomination = @Denomination";
                    SqlCommand cmdEnum = new SqlCommand(c, sqlConn);
                    cmdEnum.Parameters.AddWithValue("@CurrencyCode", ParameterValue(CurrencyCode));
                    cmdEnum.Parameters.AddWithValue("@Denomination", Denomination);
                    enumeration = (int)cmdEnum.ExecuteScalar();

                    long noteID;

                    noteID = InsertNote(CurrencyCode, -1, imageID, 0, iSubBatchID, "UNKNOWN",
                        enumeration.ToString(), iDocumentNumber, 0);
                    InsertNote(CurrencyCode, noteID, 0, backImageID, iSubBatchID, "UNKNOWN",
                        enumeration.ToString(), iDocumentNumber, 0);
                }

                return true;
            }
            catch
            {
                // a reader left open would block every later command on the shared connection
                if (rs != null)
                    rs.Close();
                return false;
            }
        }

        public override bool InsertSDNotification(long i64CurrentSubBatch, int DocumentNumber, string SDCode, bool UserAction)
        {
            try
            {
                string n = "update notes " +
                            "set SDCode = @SDCode, UserAction = '" + UserAction +
                            "' where documentnumber = " + DocumentNumber +
                            " and SubBatchID = " + i64CurrentSubBatch;
                SqlCommand cmdNote = new SqlCommand(n, sqlConn);
                cmdNote.Parameters.AddWithValue("@SDCode", ParameterValue(SDCode));
                cmdNote.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override string GetConfigurationValue(string Parameter)
        {
            try
            {
                string c = "Select value from configuration where Parameter = @Parameter";
                SqlCommand cmdConfig = new SqlCommand(c, sqlConn);
                cmdConfig.Parameters.AddWithValue("@Parameter", ParameterValue(Parameter));
                return (string)cmdConfig.ExecuteScalar();
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public override int GetDeviceCount()
        {
            try
            {
                string c = "Select count(DeviceID) from Device";
                SqlCommand cmdConfig = new SqlCommand(c, sqlConn);

                return (int)cmdConfig.ExecuteScalar();
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public override bool SetConfigurationValue(string Parameter, string value)
        {
            try
            {
                string c = "Select value from configuration where Parameter = @Parameter";
                SqlCommand cmdCommand = new SqlCommand(c, sqlConn);
                cmdCommand.Parameters.AddWithValue("@Parameter", ParameterValue(Parameter));

                if (cmdCommand.ExecuteScalar() == null)
                {
                    c = "insert into configuration values(@Parameter, @Value)";
                    cmdCommand = new SqlCommand(c, sqlConn);
                    cmdCommand.Parameters.AddWithValue("@Parameter", ParameterValue(Parameter));
                    cmdCommand.Parameters.AddWithValue("@Value", ParameterValue(value));
                    cmdCommand.ExecuteNonQuery();
                }
                else
                {
                    c = "update configuration set value = @Value where parameter = @Parameter";
                    cmdCommand = new SqlCommand(c, sqlConn);
                    cmdCommand.Parameters.AddWithValue("@Value", ParameterValue(value));
                    cmdCommand.Parameters.AddWithValue("@Parameter", ParameterValue(Parameter));
                    cmdCommand.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the image into the disk and inserts a row into the images table.
        /// </summary>
        /// <param name="ms">MemmoryStream object containing the image to be saved.</param>
        /// <param name="DeviceID">DeviceID of the device on which the image is scanned.</param>
        /// <param name="BatchNumber">Current BatchNumber of the device taken from FileName.</param>
        /// <param name="SubBatchNumber">Current SubBatchNumber of the device taken from FileName.</param>
        /// <param name="FileName">File name of the image, without extension.</param>
        /// <returns>ImageID of the image saved, or 0 on failure.</returns>
        public override long WriteCompleteImageRecord(int height, int width, MemoryStream ms, 
            string filetype, string DeviceID, string BatchNumber, string SubBatchNumber, string FileName)
        {
            string tempFinalRefPath, tempFinalFilePath;

            try
            {

                tempFinalRefPath = sDocumentReferencePath + DeviceID + "/" + BatchNumber + "/" + SubBatchNumber + "/";

                // Writing the images to disk

                tempFinalFilePath = Path.Combine(sDocumentStorageDirPath, 
                    DeviceID + "\\" + BatchNumber + "\\" + SubBatchNumber + "\\");

                if (!IsInsideFolder(sDocumentStorageDirPath, tempFinalFilePath) ||
                    !IsInsideFolder(sDocumentStorageDirPath, Path.Combine(tempFinalFilePath, FileName)))
                {
                    FlexLog.WriteLine("Image path outside storage folder: " + tempFinalFilePath + FileName, FlexLog.LogLevel.ERROR, DeviceID);
                    return 0;
                }

                CaUserImpersonation clsImpersonate = new CaUserImpersonation();
                if (clsImpersonate.ImpersonationRequired)
                    clsImpersonate.BeginImpersonation();

                // Creates a folder there is no such folder 
                try
                {
                    if (!Directory.Exists(tempFinalFilePath))
                    {
                        FlexLog.WriteLine("Creating " + tempFinalFilePath, FlexLog.LogLevel.FUNCTION, DeviceID);
                        Directory.CreateDirectory(tempFinalFilePath);
                    }
                }
                finally
                {
                    // ended also when the folder cannot be made
                    if (clsImpersonate.ImpersonationRequired)
                        clsImpersonate.EndImpersonation();
                }

                FlexLog.WriteLine("Writing file to disk", FlexLog.LogLevel.STATUS, DeviceID);

                string extension = WriteImageFile(ms, Path.Combine(tempFinalFilePath, FileName), filetype);
                tempFinalFilePath = Path.Combine(tempFinalFilePath, FileName + extension);
                tempFinalRefPath = tempFinalRefPath + FileName + extension;

                if (extension == null)
                    return 0;

                FlexLog.WriteLine("Image file written or moved! inserting image", FlexLog.LogLevel.STATUS, DeviceID);

                return InsertImage(height, width, tempFinalFilePath, tempFinalRefPath);
            }
            catch (System.Exception e)
            {
                return 0;       // Exception caught while writing the image to disk

            }
        }

        /// <summary>
        /// Writes the image as a jpeg or a G4 Tiff on to the disk depending on the filetype. 
        /// </summary>
        /// <param name="ms">The MemoryStream object containing the image to be saved.</param>
        /// <param name="sFinalFilePath">The path on which the image is to be written.</param>
        /// <param name="filetype">The type of the image (JPEG or G4TIF).</param>
        /// <returns>returns null if the operation fails, else returns the extension .jpg or ,tif </returns>
        private string WriteImageFile(MemoryStream ms, string sFinalFilePath, string filetype)
        {
            Image img = null;
            String sFinalFileExtension;
            CaUserImpersonation clsImpersonate = null;
            try
            {
                sFinalFileExtension = null;
                img = Image.FromStream(ms);

                // attempt to impersonate
                clsImpersonate = new CaUserImpersonation();

                if (clsImpersonate.ImpersonationRequired)
                    clsImpersonate.BeginImpersonation();

                switch (GetImageFileFormat(filetype))
                {
                    case "JPEG":
                        img.Save(sFinalFilePath + ".jpg", ImageFormat.Jpeg);
                        sFinalFileExtension = ".jpg";
                        break;
                    case "G4TIFF":
                        ImageCodecInfo tiffCodecInfo = GetCodec("image/tiff");
                        System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Compression;
                        // Create an EncoderParameters object.
                        // An EncoderParameters object has an array of EncoderParameter
                        // objects. In this case there is only one
                        // EncoderParameter object in the array.
                        EncoderParameters myEncoderParameters = new EncoderParameters();
                        myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, (long)EncoderValue.CompressionCCITT4);
                        img.Save(sFinalFilePath + ".tif", tiffCodecInfo, myEncoderParameters);
                        sFinalFileExtension = ".tif";
                        break;
                }

                if (clsImpersonate.ImpersonationRequired)
                    clsImpersonate.EndImpersonation();

                return sFinalFileExtension;
            }
            catch (Exception e)
            {
                // a failed save still ends the impersonation
                if (clsImpersonate != null && clsImpersonate.ImpersonationRequired)
                    clsImpersonate.EndImpersonation();
                FlexLog.WriteLine("Error writing to image file " + e.Message, FlexLog.LogLevel.ERROR, "IMSMSSQL");
                return null;
            }
            finally
            {
                if (img != null)
                    img.Dispose();
            }
        }

        #endregion
	}
}
