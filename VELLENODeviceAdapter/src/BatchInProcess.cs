using System.Collections.Generic;
using System.Linq;

namespace VELLENODeviceAdapter
{
    /// <summary>
    /// A batch the device has started. It is active from STARTBATCH (a start time set) until End;
    /// after End it is waiting while one of its sub-batches still waits for document images.
    /// </summary>
    public class BatchInProcess
    {
        private bool ended;
        private bool canceled;
        private List<SubBatchInProcess> subBatches = new List<SubBatchInProcess>();

        public string BatchNumber;
        public string BatchStartTime;
        public string BatchEndTime;
        public string BatchSubBatchCount;
        public string sBatchDirPath;
        public string BatchTextFieldA;
        public string BatchTextFieldB;
        public string BatchTextFieldC;
        public string BatchTextFieldD;
        public string BatchTextFieldE;
        public string BatchTextFieldF;
        public string sBatchInformationFilePath;

        /// <summary>
        /// A batch whose start was refused has its start time cleared and is not active.
        /// </summary>
        public bool BatchActive
        {
            get { return !ended && !string.IsNullOrEmpty(BatchStartTime); }
        }

        public bool BatchWaiting
        {
            get { return ended && !canceled && WaitingSubBatch != null; }
        }

        public bool IsCanceled
        {
            get { return canceled; }
        }

        public bool SetCancelState
        {
            set { canceled = value; }
        }

        public SubBatchInProcess ActiveSubBatch
        {
            get { return subBatches.Find(sb => sb.SubBatchActive); }
        }

        public SubBatchInProcess WaitingSubBatch
        {
            get { return subBatches.Find(sb => sb.SubBatchWaiting); }
        }

        public SubBatchInProcess StartNewSubBatch()
        {
            SubBatchInProcess subBatch = new SubBatchInProcess();
            subBatches.Add(subBatch);
            return subBatch;
        }

        /// <summary>
        /// Drops the sub-batches that are neither active nor waiting; true when none is left.
        /// </summary>
        public bool TrimSubbatchList()
        {
            subBatches.RemoveAll(sb => !sb.SubBatchActive && !sb.SubBatchWaiting);
            return subBatches.Count == 0;
        }

        public void End()
        {
            ended = true;
        }

        public void Cancel()
        {
            canceled = true;
        }
    }

    /// <summary>
    /// A sub-batch of a batch. It is active until End; after End it waits while a document it
    /// validated has fewer than two image packets (front and back).
    /// </summary>
    public class SubBatchInProcess
    {
        private bool ended;
        private bool canceled;
        private Dictionary<uint, int> packetsReceived = new Dictionary<uint, int>();
        private HashSet<uint> documentsValidated = new HashSet<uint>();
        private Dictionary<uint, InsertedDocData> insertedDocs = new Dictionary<uint, InsertedDocData>();

        public string SubBatchNumber;
        public string SubBatchStartTime;
        public string SubBatchEndTime;
        public string SubBatchDocumentCount;
        public string sSubBatchDirPath;
        public string SubBatchTextFieldA;
        public string SubBatchTextFieldB;
        public string SubBatchTextFieldC;
        public string SubBatchTextFieldD;
        public string SubBatchTextFieldE;
        public string SubBatchTextFieldF;
        public string sSubBatchInformationFilePath;

        public bool SubBatchActive
        {
            get { return !ended && !string.IsNullOrEmpty(SubBatchStartTime); }
        }

        public bool SubBatchWaiting
        {
            get
            {
                lock (packetsReceived)
                {
                    return ended && !canceled && documentsValidated.Any(seq => !packetsReceived.ContainsKey(seq) || packetsReceived[seq] < 2);
                }
            }
        }

        public bool IsCanceled
        {
            get { return canceled; }
        }

        public bool SetCancelState
        {
            set { canceled = value; }
        }

        /// <summary>
        /// While active every document belongs here; once ended only those it has seen or validated.
        /// </summary>
        public bool DocumentBelongs(uint seqNum)
        {
            lock (packetsReceived)
            {
                return SubBatchActive || packetsReceived.ContainsKey(seqNum) || documentsValidated.Contains(seqNum);
            }
        }

        public void AddDocumentReceived(uint seqNum)
        {
            lock (packetsReceived)
            {
                int count;
                packetsReceived.TryGetValue(seqNum, out count);
                packetsReceived[seqNum] = count + 1;
            }
        }

        public void AddDocumentValidated(uint seqNum)
        {
            lock (packetsReceived)
            {
                documentsValidated.Add(seqNum);
            }
        }

        /// <summary>
        /// The record of a document already inserted, or a new one with DocID -1.
        /// </summary>
        public InsertedDocData CheckInsertedDocs(uint seqNum)
        {
            InsertedDocData doc;
            return insertedDocs.TryGetValue(seqNum, out doc) ? doc : new InsertedDocData();
        }

        public void AddToInsertedDocs(uint seqNum, long docID, bool front, bool back)
        {
            InsertedDocData doc;
            if (!insertedDocs.TryGetValue(seqNum, out doc))
            {
                doc = new InsertedDocData();
                insertedDocs[seqNum] = doc;
            }
            doc.DocID = docID;
            doc.FrontInserted |= front;
            doc.BackInserted |= back;
        }

        public void End()
        {
            ended = true;
        }

        public void Cancel()
        {
            canceled = true;
        }
    }

    /// <summary>
    /// A document inserted into the database: its id and the sides stored so far.
    /// </summary>
    public class InsertedDocData
    {
        public long DocID = -1;
        public bool FrontInserted;
        public bool BackInserted;
    }
}
