/*
 * Tracks documents by sequence number in a fixed pool of 512 reusable slots, alongside a separate
 * fixed list of sequence numbers reported as valid. A document and its number can arrive in either
 * order: AddDoc marks a new document valid if its number is already listed, and ValidateDocList
 * marks documents already stored when their numbers arrive later. A slot or list entry holding -1
 * is free, and docCount and valSqnumCount are kept by hand beside the arrays rather than
 * recounted. The purge methods drop unvalidated documents and old listed numbers, which frees
 * slots and entries for reuse.
 */
using System;
using CAControlComms;

namespace ApiDefs
{
    /// <summary>
    /// One slot in the pool: the stored document, its sequence number read at SetDoc time, and a
    /// flag that only Validate sets; seqNum of -1 marks the slot as free.
    /// </summary>
    internal class DocPiece
    {
        // private variables
        private Document    document;
        private long        seqNum;
        private bool        docValid;

        // public members
        public  DocPiece() 
        {
            document = null;
            seqNum   = -1;
            docValid = false;
        }

        public void ClearDoc()
        {
            document = null;
            seqNum   = -1;
            docValid = false;
        }

        public void SetDoc(Document doc)
        {
            document = doc;
            // The number is read once here; all later lookups by DocList compare against this
            // stored value.
            seqNum   = doc.SequenceNumber;
            // Reusing a slot drops any earlier validation, so a newly stored document starts
            // unvalidated.
            docValid = false;
        }

        public void Validate()
        {
            docValid = true;
        }

        public bool IsValid()
        {
            return docValid;
        }

        public Document GetDoc()
        {
            return document;
        }

        public string GetMicr()
        {
            // Returns an empty string for a free slot instead of null.
            return document != null ? document.Serial : "";
        }

        public long GetSeqNum()
        {
            return seqNum;
        }
    }  // end of DocPiece class

    internal class DocList
    {
        // constants
        public const int MAX_DOCLIST_SIZE = 512;
        public const int MAX_SEQLIST_SIZE = 512;
        /// <summary>
        /// PurgeLists keeps a listed number until the purge threshold passes it by more than this
        /// margin; see the example there.
        /// </summary>
        public const int SEQNUM_PURGE_MARGIN = 32;

        // private variables
        private DocPiece[]  docList;
        /// <summary>
        /// Adjusted on every set or clear of a slot; nothing recounts it from the slots themselves.
        /// </summary>
        private int         docCount;
        /// <summary>
        /// Sequence numbers reported valid, held in no particular order; -1 marks a free entry.
        /// </summary>
        private long[]      valSqnumList;
        private int         valSqnumCount;

        // public methods
        public DocList()
        {
            try
            {
                docList = new DocPiece[MAX_DOCLIST_SIZE];
                for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
                {
                    // Every slot gets a DocPiece up front, so later loops never meet a null slot
                    // and reuse goes through ClearDoc and SetDoc.
                    docList[index] = new DocPiece();
                }
            }
            catch (Exception)
            {
                // Insufficient memory
                ExceptionHandler.Error("3C7D", "Insufficient memory");
            }

            docCount = 0;

            try
            {
                valSqnumList = new long[MAX_DOCLIST_SIZE];
            }
            catch (Exception)
            {
                // Insufficient memory
                ExceptionHandler.Error("H100", "Insufficient memory");
            }

            valSqnumCount = 0;
            // Needed because a new long array holds zeros, which would otherwise read as listed
            // sequence number 0.
            ClearSqnumList();
        }

        public void ClearSqnumList()
        {
            for (int index = 0; index < MAX_SEQLIST_SIZE; index++)
            {
                valSqnumList[index] = -1;
            }

            valSqnumCount = 0;
        }

        /// <summary>
        /// Clears every unvalidated document numbered below sqnum and every listed number more than
        /// SEQNUM_PURGE_MARGIN below it. Example with sqnum 100: a listed 67 goes (67 + 32 = 99
        /// &lt; 100) while 68 stays (100 is not below 100); an unvalidated document 99 goes, a
        /// validated one stays.
        /// </summary>
        public void PurgeLists(uint sqnum)
        {
            long lSqnum;

            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                lSqnum = docList[index].GetSeqNum();
                // The -1 check keeps free slots out, since -1 is below any sqnum and would
                // otherwise be cleared and counted again.
                if ((lSqnum != -1) && (lSqnum < sqnum) && !docList[index].IsValid())
                {
                    docList[index].ClearDoc();
                    --docCount;
                }
            }

            for (int index = 0; index < MAX_SEQLIST_SIZE; index++)
            {
                if (valSqnumList[index] != -1 && valSqnumList[index] + SEQNUM_PURGE_MARGIN < sqnum)
                {
                    valSqnumList[index] = -1;
                    --valSqnumCount;
                }
            }
        }

        /// <summary>
        /// Drops every stored document not yet validated, whatever its number, then empties the
        /// whole valid-number list, so already validated documents stay but no later arrival can
        /// match a number listed before this call.
        /// </summary>
        public void PurgeInvalidSqDoc()
        {
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                if (docList[index].GetSeqNum() != -1 && !docList[index].IsValid())
                {
                    docList[index].ClearDoc();
                    --docCount;
                }
            }

            ClearSqnumList();
        }

        /// <summary>
        /// Removes only the first entry equal to sqnum; repeated entries of the same number stay
        /// listed.
        /// </summary>
        public void ClearSqnum(uint sqnum)
        {
            for (int index = 0; index < MAX_SEQLIST_SIZE; index++)
            {
                if (valSqnumList[index] == sqnum)
                {
                    valSqnumList[index] = -1;
                    --valSqnumCount;
                    break;
                }
            }
        }

        /// <summary>
        /// Puts sqnum into the first free entry without checking for a repeat, so the same number
        /// can take several entries.
        /// </summary>
        public void AddValSqnum(uint sqnum)
        {
            if (valSqnumCount >= MAX_SEQLIST_SIZE)
            {
                // Sequence number list is full
                ExceptionHandler.Error("9B33", "Sequence number list is full");
            }

            // Scans for a free entry instead of appending at valSqnumCount, because ClearSqnum and
            // the purges leave holes anywhere in the array.
            for (int index = 0; index < MAX_SEQLIST_SIZE; index++)
            {
                if (valSqnumList[index] == -1)
                {
                    valSqnumList[index] = sqnum;
                    ++valSqnumCount;
                    return;
                }
            }
            // Sequence number list is full
            ExceptionHandler.Error("77N9", "Sequence number list is full");
        }

        /// <summary>
        /// First lists every number, then marks the first stored document matching each listed
        /// entry, including entries from earlier calls. Convert.ToUInt32 throws FormatException or
        /// OverflowException on text that is not a uint, such as "-1"; numbers converted before the
        /// failing one stay listed.
        /// </summary>
        public void ValidateDocList(String[] seqNumList)
        {
            for (int index = 0; index < seqNumList.Length; index++)
            {
                AddValSqnum(Convert.ToUInt32(seqNumList[index]));
            }

            for (int sqnumIndex = 0; sqnumIndex < MAX_SEQLIST_SIZE; sqnumIndex++)
            {
                if (valSqnumList[sqnumIndex] != -1)
                {
                    for (int docIndex = 0; docIndex < MAX_DOCLIST_SIZE; docIndex++)
                    {
                        if (docList[docIndex].GetSeqNum() == valSqnumList[sqnumIndex])
                        {
                            docList[docIndex].Validate();
                            break;
                        }
                    }
                }
            }
        }

        public bool IsSqnumListEmpty()
        {
            return valSqnumCount <= 0;
        }

        /// <summary>
        /// Finds the smallest sequence number among validated documents. The start value
        /// 0xFFFFFFFFFF exceeds any uint, so it survives only when no document is valid; then sqnum
        /// is set to 0 and false is returned.
        /// </summary>
        public bool GetFirstValSqnum(ref uint sqnum)
        {
            long lMinSqnum = 0xFFFFFFFFFF;
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                if (docList[index].IsValid() && docList[index].GetSeqNum() < lMinSqnum)
                {
                    lMinSqnum = docList[index].GetSeqNum();
                }
            }

            if (lMinSqnum != 0xFFFFFFFFFF)
            {
                sqnum = (uint)lMinSqnum;
                return true;
            }
            else
            {
                sqnum = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the slot itself, not the document, so callers can check IsValid or GetMicr; the
        /// first matching slot wins, and null means no slot holds that number.
        /// </summary>
        public DocPiece GetDoc(uint sqnum)
        {
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                if (docList[index].GetSeqNum() == sqnum)
                {
                    return docList[index];
                }
            }
            return null;
        }

        /// <summary>
        /// index is both start and result: the search starts at index inclusive and writes back the
        /// slot found, so to walk all valid documents the caller passes 0, then index + 1 after
        /// each hit. With no hit, index is unchanged and null is returned.
        /// </summary>
        public Document GetNextValidDoc(ref int index)
        {
            for (int docIndex = index; docIndex < MAX_DOCLIST_SIZE; docIndex++)
            {
                if (docList[docIndex].GetSeqNum() != -1 && docList[docIndex].IsValid())
                {
                    index = docIndex;
                    return docList[docIndex].GetDoc();
                }
            }
            return null;
        }

        //
        // PurgeFirstDoc() is private function.
        //
        private void PurgeFirstDoc()
        {
	        // Evicts the occupied slot with the smallest sequence number, validated or not. It is
	        // called only from AddDoc when the pool is nearly full, so an occupied slot exists;
	        // index starting at 0 is the fallback.
	        int index = 0;
	        long minSqnum = 0xFFFFFFFF;

	        for (int docIndex = 0; docIndex < MAX_DOCLIST_SIZE; docIndex++)
	        {
		        long sqnum = docList[docIndex].GetSeqNum();
		        if (sqnum != -1 && sqnum < minSqnum)
		        {
			        minSqnum = sqnum;
			        index = docIndex;
		        }
	        }

	        docList[index].ClearDoc();
            --docCount;
        }

        /// <summary>
        /// Clears only the first slot holding sqnum; a matching entry in the valid-number list
        /// stays listed.
        /// </summary>
        public void ClearDoc(uint sqnum)
        {
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                if (docList[index].GetSeqNum() == sqnum)
                {
                    docList[index].ClearDoc();
                    --docCount;
                    return;
                }
            }
        }

        public int GetDocCount()
        {
            return docCount;
        }

        public bool IsDocListEmpty()
        {
            return docCount <= 0;
        }

        /// <summary>
        /// False both for an unvalidated document and for a number with no stored document.
        /// </summary>
        public bool IsDocValid(uint sqnum)
        {
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                if (docList[index].GetSeqNum() == sqnum)
                {
                    return docList[index].IsValid();
                }
            }
            return false;
        }

        public void AddDoc(Document doc)
        {
            // Add doc and setting doc is done in two separate for loop
            // before poping up any error message box to ensure that
            // error message figure out bast on same doc list even with
            // multi-thread.

            int docIndex;
            // Slot filled by the search below, reused by the validation loop at the end.
            int docListIndex = 0;

            // purge first
            if (docCount + 1 >= MAX_DOCLIST_SIZE)
            {
                // Example: with docCount 511, 511 + 1 >= 512 evicts the oldest document, leaving
                // 510, and the insert below brings it back to 511, so this path keeps docCount at
                // most 511.
                PurgeFirstDoc();
            }

            // Search empty doc piece
            docIndex = 0;
            for (; docIndex < MAX_DOCLIST_SIZE; docIndex++)
            {
                // Takes the first free slot; the document is stored even if another slot already
                // holds the same number.
                if (docList[docIndex].GetSeqNum() == -1)
                {
                    docList[docIndex].SetDoc(doc);
                    docListIndex = docIndex;
                    ++docCount;
                    break;
                }
            }

            // should not going to happen because we have already run a doc list purge
            if (docIndex >= MAX_DOCLIST_SIZE)
            {
                // Document list is full
                ExceptionHandler.Error("9BV1", "Document list is full");
            }

            // check if this doc already validated
            docIndex = 0;
            // Matches numbers that arrived earlier through ValidateDocList, so a document whose
            // number is already listed is valid at once.
            for (; docIndex < MAX_SEQLIST_SIZE; docIndex++)
            {
                if (valSqnumList[docIndex] == doc.SequenceNumber)
                {
                    docList[docListIndex].Validate();
                    break;
                }
            }
        }

        // Clear all doc pieces in doc list
        public void ClearDocList()
        {
            // Leaves valSqnumList untouched, so numbers listed before this call still validate
            // documents added afterwards.
            for (int index = 0; index < MAX_DOCLIST_SIZE; index++)
            {
                docList[index].ClearDoc();
            }
            docCount = 0;
        }

    }  // end of class DocList
}
