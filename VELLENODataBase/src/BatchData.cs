/*
 * Holds one scanning batch in memory as a DataSet: a Batch table of name/value parameters, plus
 * Subbatch, Images, Notes, Checks and Tickets tables that are each created on first use. Every
 * column is added without a type, so all values are stored as text. Callers either build the batch
 * from a batch name or fill it with LoadFromFile. They then create subbatches, add images and
 * documents, and later mark documents valid or set their fields. A document is matched by string
 * filters on SubbatchID and SequenceNumber, so it is identified by its subbatch and its position
 * within it.
 */
using System.Collections.Generic;
using System.Data;

namespace VELLENODataBase
{
    /// <summary>
    /// Every lookup goes through DataTable.Select with the argument quoted as text, so numbers
    /// compare as their decimal strings; for example, subbatch 5 matches the stored "5".
    /// </summary>
    class BatchData
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used until LoadFromFile fills it, so
        /// every other member that touches Data then throws NullReferenceException.
        /// </summary>
        DataSet Data;

        /// <summary>
        /// Returns the live DataSet reference, so changes made through it are seen by every method
        /// here.
        /// </summary>
        public DataSet BatchDS
        {
            get
            {
                return Data;
            }
        }
        /// <summary>
        /// Leaves Data null, so LoadFromFile has to run before any other member is used.
        /// </summary>
        public BatchData()
        {

        }
        public BatchData(string BatchName)
        {
            // The batch name becomes the DataSet name, which BatchID and TempFile later parse as a
            // number.
            Data = new DataSet(BatchName);
            DataTable Batch = new DataTable("Batch");
            // Columns added without a type hold strings, so Value always comes back as text.
            Batch.Columns.Add("Parameter");
            Batch.Columns.Add("Value");
            Data.Tables.Add(Batch);
        }

        public long BatchID
        {
            get
            {
                // Throws FormatException unless the DataSet name is decimal integer text; for
                // example, a batch named "1024" gives 1024.
                return long.Parse(Data.DataSetName);
            }
        }

        public void SetInfo(string Name, string Value)
        {
            DataTable Batch = Data.Tables["Batch"];
            // Every earlier row with this name is removed before the new row is added, so after
            // the call exactly one row holds it; SetInfo("Mode","A") followed by
            // SetInfo("Mode","B") leaves only B.
            DataRow[] parameters = Batch.Select("parameter = '" + Name + "'");
            foreach (DataRow parameter in parameters)
            {
                Batch.Rows.Remove(parameter);
            }
            Batch.Rows.Add(new object[] { Name, Value });
        }
        public string getInfo(string Name)
        {
            try
            {
                DataTable Batch = Data.Tables["Batch"];
                DataRow[] parameters = Batch.Select("parameter = '" + Name + "'");
                // When no row matches, parameters[0] throws and the catch turns that into null,
                // which is the same result a missing Batch table gives.
                return parameters[0]["Value"].ToString();
            }
            catch
            {
                return null;
            }
        }

        public long FindSubbatch( string SubBatchNumber)
        {
            try
            {
                // A missing Subbatch table, no matching row, or an ID that does not parse all end
                // in the empty catch or the fall-through, so a result of 0 means not found.
                DataRow[] SubBatches = Data.Tables["Subbatch"].Select("SubbatchNumber = '" + SubBatchNumber + "'");
                if (SubBatches.Length > 0)
                {
                    return long.Parse(SubBatches[0]["SubBatchID"].ToString());
                }
            }
            catch
            {
            }
            return 0;
        }

        public long CreateSubbatch( long SubBatchID)
        {
            // The table is created on the first call, so SetSubBatchInfo, which selects from it
            // without a null check, must follow at least one CreateSubbatch.
            DataTable SubBatches = Data.Tables["Subbatch"];
            if (SubBatches == null)
            {
                SubBatches = new DataTable("Subbatch");
                SubBatches.Columns.Add("SubbatchID");
                SubBatches.Columns.Add("SubBatchNumber");
                SubBatches.Columns.Add("SubBatchStartTime");
                SubBatches.Columns.Add("SubBatchEndTime");
                SubBatches.Columns.Add("SubBatchDocumentCount");
                SubBatches.Columns.Add("SubBatchLabel0");
                SubBatches.Columns.Add("SubBatchLabel1");
                SubBatches.Columns.Add("SubBatchLabel2");
                SubBatches.Columns.Add("SubBatchLabel3");
                Data.Tables.Add(SubBatches);
            }
            // Only the ID is filled here; the number, times, count and labels stay DBNull until
            // SetSubBatchInfo writes them. The ID is returned unchanged, and nothing stops a
            // duplicate ID from being added.
            DataRow Subbatch = SubBatches.NewRow();
            Subbatch["SubbatchID"] = SubBatchID.ToString();
            SubBatches.Rows.Add(Subbatch);
            return SubBatchID;
        }
        public void SetSubBatchInfo(long SubBatchID, string Name, string value)
        {
            DataRow[] SubBatches = Data.Tables["Subbatch"].Select("SubBatchID = '" + SubBatchID + "'");
            if (SubBatches.Length > 0)
            {
                // Name must be one of the Subbatch column names, otherwise the row indexer throws
                // ArgumentException; only the first row with this ID is changed.
                SubBatches[0][Name] = value;
            }
        }

        public long AddImage(long ImageID, string FilePath)
        {
            // The table is created lazily like the others; each call appends a row even for an
            // ImageID already present, and the given ID is returned as is.
            DataTable Images = Data.Tables["Images"];
            if (Images == null)
            {
                Images = new DataTable("Images");
                Images.Columns.Add("ImageID");
                Images.Columns.Add("ImageFilePath");
                Data.Tables.Add(Images);
            }
            Images.Rows.Add(new object[] { ImageID, FilePath });

            return ImageID;
        }

        public long AddNote( long InsertedNote, long NoteID,
            long i64CurrentSubBatch, long i64FrontImageID, long i64RearImageID,
            string SerialNumber, string Denomination,
            string Currency, int SequenceNumber)
        {
            // A note is stored in two passes, one per side: the first call adds the row, and a
            // later call with InsertedNote other than -1 finds that row by subbatch and sequence
            // number and fills in the other image.
            DataTable Notes = Data.Tables["Notes"];
            if (Notes == null)
            {
                Notes = new DataTable("Notes");
                Notes.Columns.Add("NoteID");
                Notes.Columns.Add("SubbatchID");
                Notes.Columns.Add("FrontImageID");
                Notes.Columns.Add("RearImageID");
                Notes.Columns.Add("SerialNumber");
                Notes.Columns.Add("Denomination");
                Notes.Columns.Add("Currency");
                Notes.Columns.Add("SequenceNumber");
                Notes.Columns.Add("valid");
                Data.Tables.Add(Notes);

                // The first note ever added always makes a new row, whatever InsertedNote is;
                // valid starts at 0 until SetValid sets it to 1.
                Notes.Rows.Add(new object[] { NoteID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, SerialNumber, Denomination, Currency, SequenceNumber, 0 });
                return NoteID;
            }
            else
            {
                // An InsertedNote of -1 forces a new row without searching for an existing one.
                if (InsertedNote == -1)
                {
                    Notes.Rows.Add(new object[] { NoteID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, SerialNumber, Denomination, Currency, SequenceNumber, 0 });
                    return NoteID;
                }
                // The match is on subbatch and SequenceNumber, so the same sequence number in two
                // subbatches of one batch gives two rows; only the first match is updated.
                DataRow[] rows = Notes.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + SequenceNumber + "'");
                if (rows.Length > 0)
                {
                    // A front ID of "-1" marks a row whose front side is still missing. For
                    // example, a row saved with front -1 and rear 7 takes front 12 and the serial
                    // number from a call passing 12, while a row that already has a real front
                    // gets only the rear ID.
                    if (rows[0]["FrontImageID"].ToString() == "-1")
                    {
                        rows[0]["FrontImageID"] = i64FrontImageID.ToString();
                        rows[0]["SerialNumber"] = SerialNumber;
                    }
                    else
                    {
                        rows[0]["RearImageID"] = i64RearImageID.ToString();
                    }
                    // Returns the stored NoteID rather than the NoteID argument, so the caller
                    // learns which note both sides belong to.
                    return long.Parse(rows[0]["NoteID"].ToString());
                }
                // When no row matches, the call falls back to appending a new row, as in the -1
                // case.
                Notes.Rows.Add(new object[] { NoteID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, SerialNumber, Denomination, Currency, SequenceNumber, 0 });
                return NoteID;
            }
        }

        /// <summary>
        /// Follows the same two-pass pattern as AddNote, and also stores the amount and the
        /// Modified flag, which are written only when a new row is added.
        /// </summary>
        public long AddCheck(long InsertedCheck, long CheckID,
            long i64CurrentSubBatch, long i64FrontImageID, long i64RearImageID,
            string MicrNumber, string Currency, int SequenceNumber, float amount, bool modified)
        {
            DataTable Checks = Data.Tables["Checks"];
            if (Checks == null)
            {
                Checks = new DataTable("Checks");
                Checks.Columns.Add("CheckID");
                Checks.Columns.Add("SubbatchID");
                Checks.Columns.Add("FrontImageID");
                Checks.Columns.Add("RearImageID");
                Checks.Columns.Add("MicrNumber");
                Checks.Columns.Add("Currency");
                Checks.Columns.Add("SequenceNumber");
                Checks.Columns.Add("valid");
                Checks.Columns.Add("Value");
                Checks.Columns.Add("Modified");
                Data.Tables.Add(Checks);

                Checks.Rows.Add(new object[] { CheckID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, MicrNumber, Currency, SequenceNumber, 0, amount, modified });
                return CheckID;
            }
            else
            {
                if (InsertedCheck == -1)
                {
                    Checks.Rows.Add(new object[] { CheckID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, MicrNumber, Currency, SequenceNumber, 0, amount, modified });
                    return CheckID;
                }
                DataRow[] rows = Checks.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + SequenceNumber + "'");
                if (rows.Length > 0)
                {
                    // Here a front ID of "0", not "-1", marks a row still waiting for its front
                    // image, and the MICR number is written along with it.
                    if (rows[0]["FrontImageID"].ToString() == "0")
                    {
                        rows[0]["FrontImageID"] = i64FrontImageID.ToString();
                        rows[0]["MicrNumber"] = MicrNumber;
                    }
                    else
                    {
                        rows[0]["RearImageID"] = i64RearImageID.ToString();
                    }
                    // As with notes, the existing row's CheckID is returned, not the argument.
                    return long.Parse(rows[0]["CheckID"].ToString());
                }
                Checks.Rows.Add(new object[] { CheckID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, MicrNumber, Currency, SequenceNumber, 0, amount, modified });
                return CheckID;
            }
        }

        /// <summary>
        /// The same two-pass pattern again, for tickets, with the barcode written alongside the
        /// front image.
        /// </summary>
        public long AddTicket(long InsertedTicket, long TicketID,
            long i64CurrentSubBatch, long i64FrontImageID, long i64RearImageID,
            string Barcode, int SequenceNumber)
        {
            DataTable Tickets = Data.Tables["Tickets"];
            if (Tickets == null)
            {
                Tickets = new DataTable("Tickets");
                Tickets.Columns.Add("TicketID");
                Tickets.Columns.Add("SubbatchID");
                Tickets.Columns.Add("FrontImageID");
                Tickets.Columns.Add("RearImageID");
                Tickets.Columns.Add("Barcode");
                Tickets.Columns.Add("SequenceNumber");
                Tickets.Columns.Add("valid");
                Data.Tables.Add(Tickets);

                Tickets.Rows.Add(new object[] { TicketID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, Barcode, SequenceNumber, 0 });
                return TicketID;
            }
            else
            {
                if (InsertedTicket == -1)
                {
                    Tickets.Rows.Add(new object[] { TicketID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, Barcode, SequenceNumber, 0 });
                    return TicketID;
                }
                DataRow[] rows = Tickets.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + SequenceNumber + "'");
                if (rows.Length > 0)
                {
                    // As for checks, "0" marks a row whose front image is missing.
                    if (rows[0]["FrontImageID"].ToString() == "0")
                    {
                        rows[0]["FrontImageID"] = i64FrontImageID.ToString();
                        rows[0]["Barcode"] = Barcode;
                    }
                    else
                    {
                        rows[0]["RearImageID"] = i64RearImageID.ToString();
                    }
                    return long.Parse(rows[0]["TicketID"].ToString());
                }
                Tickets.Rows.Add(new object[] { TicketID, i64CurrentSubBatch, i64FrontImageID, i64RearImageID, Barcode, SequenceNumber, 0 });
                return TicketID;
            }
        }

        /// <summary>
        /// Returns true as soon as one table has a matching row, after marking every match in that
        /// table; a sequence number found among the notes therefore leaves checks and tickets with
        /// the same number unmarked.
        /// </summary>
        public bool SetValid( long i64CurrentSubBatch, int DocumentNumber, string SerialNumber)
        {
            // The document is looked for in the notes, then the checks, then the tickets.
            DataTable Notes = Data.Tables["Notes"];
            if (Notes != null)
            {
                DataRow[] rows = Notes.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row["valid"] = 1;
                }
                if (rows.Length > 0)
                    return true;
            }
            DataTable Checks = Data.Tables["Checks"];
            if (Checks != null)
            {
                DataRow[] rows = Checks.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row["valid"] = 1;
                }
                if (rows.Length > 0)
                    return true;
            }
            DataTable Tickets = Data.Tables["Tickets"];
            if (Tickets != null)
            {
                DataRow[] rows = Tickets.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row["valid"] = 1;
                }
                // Once the Tickets table exists, this returns true even when no ticket row
                // matched.
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets column Name on every note with this subbatch and sequence number. The result only
        /// reports whether the Notes table exists, so true can come back with no row changed, and
        /// an unknown Name throws ArgumentException when a row matches.
        /// </summary>
        public bool SetNoteValue( long i64CurrentSubBatch, int DocumentNumber,string Name,string value)
        {
            DataTable Notes = Data.Tables["Notes"];
            if (Notes != null)
            {
                DataRow[] rows = Notes.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row[Name] = value;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same as SetNoteValue but for the Checks table; Name must be one of its columns, such as
        /// Value or Modified.
        /// </summary>
        public bool SetCheckValue( long i64CurrentSubBatch, int DocumentNumber, string Name, string value)
        {
            DataTable Checks = Data.Tables["Checks"];
            if (Checks != null)
            {
                DataRow[] rows = Checks.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row[Name] = value;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same as SetNoteValue but for the Tickets table, whose columns include Barcode and valid.
        /// </summary>
        public bool SetTicketValue( long i64CurrentSubBatch, int DocumentNumber, string Name, string value)
        {
            DataTable Tickets = Data.Tables["Tickets"];
            if (Tickets != null)
            {
                DataRow[] rows = Tickets.Select("SubbatchID = '" + i64CurrentSubBatch + "' and SequenceNumber = '" + DocumentNumber + "'");
                foreach (DataRow row in rows)
                {
                    row[Name] = value;
                }
                return true;
            }
            return false;
        }

        public string TempFile
        {
            get
            {
                // Built from BatchID, so a batch named "42" gives "42.xml", and a non-numeric
                // batch name throws here.
                return BatchID + ".xml";
            }
        }

        public void LoadFromFile( string FileName)
        {
            // ReadXml merges the file into the existing DataSet, so loading into a batch that
            // already holds rows adds to them; tables read from the file are then found by name by
            // the add methods instead of being created again. A batch made without a name takes
            // the file's.
            if (Data == null)
                Data = new DataSet();
            Data.ReadXml(FileName);
        }
    }
}
