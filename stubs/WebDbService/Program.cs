// Stand-in for the web database service behind VELLENOWebDB (IMSWEBDB), which this machine has not:
// an HTTP SOAP 1.1 server on 127.0.0.1 answering the operations the VELLENODataService proxy calls.
// It keeps what it is sent in a DataSet, saved as store.xml in its folder after every call, writes
// the image bytes to that folder, and answers from what it keeps.
//
// Usage: WebDbService <port> <folder>
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace WebDbService
{
    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Service = "http://tempuri.org/";
        static readonly DataSet Store = new DataSet("store");
        static string folder;
        static long nextId = 1;

        static void Main(string[] args)
        {
            folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            Table("Device", "DeviceID", "DeviceType", "Lastbatch", "SignedOn", "SignedOff");
            Table("Batch", "BatchID", "DeviceID", "BatchNumber", "StartTime", "EndTime", "SubBatchCount", "TextFields");
            Table("SubBatch", "SubBatchID", "BatchID", "DeviceID", "SubBatchNumber", "StartTime", "EndTime", "DocumentCount", "TextFields");
            Table("Images", "ImageID", "ImageHeight", "ImageWidth", "ImageFilePath", "ImageFileUrl");
            Table("Notes", "NoteID", "SubBatchID", "DocumentNumber", "ImageID", "BackImageID", "CurrencyCode", "SerialNumber", "OrgSerialNumber", "Denomination", "Series", "Valid");
            Table("Checks", "CheckID", "SubBatchID", "DocumentNumber", "FrontImageID", "BackImageID", "CurrencyCode", "Micr", "OrgMicr", "Value", "Modified", "Valid");
            Table("Tickets", "TicketID", "SubBatchID", "DocumentNumber", "ImageID", "BackImageID", "TicketNumber", "OrgTicketNumber", "Valid");
            Table("UnknownDocs", "UnknownDocsID", "SubBatchID", "DocumentNumber", "ImageID", "BackImageID");
            Table("SDNotification", "SubBatchID", "DocumentNumber", "SDCode", "UserAction");
            Table("Configuration", "Parameter", "Value");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string reply;
                try
                {
                    XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    Console.WriteLine(call.Name.LocalName);
                    object result;
                    lock (Store)
                    {
                        result = Answer(call.Name.LocalName, call);
                        Store.WriteXml(Path.Combine(folder, "store.xml"));
                    }
                    XElement response = new XElement(Service + (call.Name.LocalName + "Response"));
                    if (result != null)
                    {
                        response.Add(new XElement(Service + (call.Name.LocalName + "Result"), Text(result)));
                    }
                    reply = Envelope(response);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    reply = Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
                }
                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static object Answer(string operation, XElement call)
        {
            Func<string, string> s = name => (string)call.Element(Service + name);
            Func<string, long> l = name => long.Parse(s(name));
            switch (operation)
            {
                case "FindDevice":
                    return Rows("Device", "DeviceID", s("DeviceID")).Any();
                case "SetDeviceInfo":
                    DataRow device = Rows("Device", "DeviceID", s("DeviceID")).FirstOrDefault() ?? Add("Device", "DeviceID", s("DeviceID"));
                    Set(device, "DeviceType", s("DeviceType"), "Lastbatch", s("i64CurrentBatch"), "SignedOn", s("SignedOn"), "SignedOff", s("SignedOff"));
                    return true;
                case "FindBatch":
                    return Id(Rows("Batch", "DeviceID", s("DeviceID"), "BatchNumber", s("BatchNumber"), "StartTime", s("BatchStartTime")).LastOrDefault(), "BatchID");
                case "SetBatchInfo":
                    DataRow batch = Rows("Batch", "BatchID", s("i64CurrentBatch")).FirstOrDefault() ?? Add("Batch", "BatchID", (nextId++).ToString());
                    Set(batch, "DeviceID", s("DeviceID"), "BatchNumber", s("BatchNumber"), "StartTime", s("BatchStartTime"), "EndTime", s("BatchEndTime"),
                        "SubBatchCount", s("BatchSubBatchCount"), "TextFields", Strings(call, "BatchTextField"));
                    return Id(batch, "BatchID");
                case "FindSubBatch":
                    return Id(Rows("SubBatch", "DeviceID", s("DeviceID"), "SubBatchNumber", s("SubBatchNumber"), "BatchID", s("i64CurrentBatch")).LastOrDefault(), "SubBatchID");
                case "SetSubBatchInfo":
                    DataRow sub = Rows("SubBatch", "SubBatchID", s("i64CurrentSubBatch")).FirstOrDefault() ?? Add("SubBatch", "SubBatchID", (nextId++).ToString());
                    Set(sub, "BatchID", s("i64CurrentBatch"), "DeviceID", s("DeviceID"), "SubBatchNumber", s("BatchNumber"), "StartTime", s("SubBatchStartTime"),
                        "EndTime", s("SubBatchEndTime"), "DocumentCount", s("SubBatchDocumentCount"), "TextFields", Strings(call, "SubBatchTextField"));
                    return Id(sub, "SubBatchID");
                case "InsertImage":
                    return Id(Image(s("height"), s("width"), s("sFinalFilePath"), s("sReferencePath")), "ImageID");
                case "WriteCompleteImageRecord":
                    string relative = Path.Combine(s("DeviceID"), s("BatchNumber"), s("SubBatchNumber"), Path.GetFileName(s("FileName")));
                    string path = Path.Combine(folder, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, Convert.FromBase64String(s("image") ?? ""));
                    return Id(Image(s("height"), s("width"), path, relative.Replace('\\', '/')), "ImageID");
                case "InsertNote":
                    return Document("Notes", "NoteID", l("noteID"), s("i64CurrentSubBatch"), s("SequenceNumber"), "ImageID", s("i64FrontImageID"), s("i64RearImageID"),
                        "CurrencyCode", s("Currency"), "SerialNumber", s("SerialNumber"), "OrgSerialNumber", s("SerialNumber"), "Denomination", s("Denomination"), "Series", s("Series"));
                case "InsertCheck":
                    return Document("Checks", "CheckID", l("checkID"), s("i64CurrentSubBatch"), s("SequenceNumber"), "FrontImageID", s("i64FrontImageID"), s("i64RearImageID"),
                        "CurrencyCode", s("Currency"), "Micr", s("MicrNumber"), "OrgMicr", s("MicrNumber"), "Value", s("amount"), "Modified", s("modified"));
                case "InsertTicket":
                    return Document("Tickets", "TicketID", l("ticketID"), s("i64CurrentSubBatch"), s("SequenceNumber"), "ImageID", s("i64FrontImageID"), s("i64RearImageID"),
                        "TicketNumber", s("TicketNumber"), "OrgTicketNumber", s("TicketNumber"));
                case "InsertUnknown":
                    return Document("UnknownDocs", "UnknownDocsID", l("unknownID"), s("i64CurrentSubBatch"), s("SequenceNumber"), "ImageID", s("i64FrontImageID"), s("i64RearImageID"));
                case "SetNoteValid":
                    return Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Notes", "Checks", "Tickets" }, "Valid", "1");
                case "SetSerialNumber":
                case "CorrectNoteSerialNumber":
                    return Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Notes" }, "SerialNumber", s("SerialNumber"));
                case "CorrectCheckMicrNumber":
                    return Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Checks" }, "Micr", s("SerialNumber"));
                case "CorrectTicketNumber":
                    return Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Tickets" }, "TicketNumber", s("TicketNumber"));
                case "CorrectNoteDenomination":
                    return Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Notes" }, "Denomination", s("Denomination"))
                        && Update(s("i64CurrentSubBatch"), s("DocumentNumber"), new[] { "Notes" }, "CurrencyCode", s("CurrencyCode"));
                case "InsertSDNotification":
                    Set(Add("SDNotification", "SubBatchID", s("i64CurrentSubBatch")), "DocumentNumber", s("DocumentNumber"), "SDCode", s("SDCode"), "UserAction", s("UserAction"));
                    return true;
                case "GetConfigurationValue":
                    DataRow parameter = Rows("Configuration", "Parameter", s("Parameter")).FirstOrDefault();
                    return parameter == null ? "" : (string)parameter["Value"];
                case "SetConfigurationValue":
                    Set(Rows("Configuration", "Parameter", s("Parameter")).FirstOrDefault() ?? Add("Configuration", "Parameter", s("Parameter")), "Value", s("Value"));
                    return null;
            }
            throw new InvalidOperationException("no operation " + operation);
        }

        static void Table(string name, params string[] columns)
        {
            DataTable table = Store.Tables.Add(name);
            foreach (string column in columns)
            {
                table.Columns.Add(column);
            }
        }

        /// <summary>Rows whose columns hold the given values (name, value, name, value, ...).</summary>
        static DataRow[] Rows(string table, params string[] match)
        {
            return Store.Tables[table].Rows.Cast<DataRow>().Where(r =>
                Enumerable.Range(0, match.Length / 2).All(i => (r[match[2 * i]] as string ?? "") == (match[2 * i + 1] ?? ""))).ToArray();
        }

        static DataRow Add(string table, string column, string value)
        {
            DataRow row = Store.Tables[table].NewRow();
            row[column] = value;
            Store.Tables[table].Rows.Add(row);
            return row;
        }

        static void Set(DataRow row, params string[] values)
        {
            for (int i = 0; i < values.Length; i += 2)
            {
                row[values[i]] = values[i + 1];
            }
        }

        static long Id(DataRow row, string column)
        {
            return row == null ? 0 : long.Parse((string)row[column]);
        }

        static DataRow Image(string height, string width, string path, string url)
        {
            DataRow image = Add("Images", "ImageID", (nextId++).ToString());
            Set(image, "ImageHeight", height, "ImageWidth", width, "ImageFilePath", path, "ImageFileUrl", url);
            return image;
        }

        /// <summary>
        /// A new document, or, for the id of one already kept, its other side: an image id of 0 leaves that side.
        /// </summary>
        static long Document(string table, string idColumn, long id, string subBatch, string number, string frontColumn, string front, string back, params string[] values)
        {
            DataRow row = Rows(table, idColumn, id.ToString()).FirstOrDefault();
            if (row == null)
            {
                row = Add(table, idColumn, (nextId++).ToString());
                Set(row, "SubBatchID", subBatch, "DocumentNumber", number, "Valid", "0");
                Set(row, values);
            }
            if (front != "0")
            {
                row[frontColumn] = front;
            }
            if (back != "0")
            {
                row["BackImageID"] = back;
            }
            return Id(row, idColumn);
        }

        /// <summary>Sets a column of the document with that number in the sub-batch, in the first table that has it.</summary>
        static bool Update(string subBatch, string number, string[] tables, string column, string value)
        {
            foreach (string table in tables)
            {
                DataRow[] rows = Rows(table, "SubBatchID", subBatch, "DocumentNumber", number);
                foreach (DataRow row in rows)
                {
                    row[column] = value;
                }
                if (rows.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        static string Strings(XElement call, string name)
        {
            XElement list = call.Element(Service + name);
            return list == null ? "" : string.Join("|", list.Elements().Select(e => (string)e));
        }

        static string Text(object value)
        {
            return value is bool ? ((bool)value ? "true" : "false") : value.ToString();
        }

        static string Envelope(XElement content)
        {
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", content))).ToString();
        }
    }
}
