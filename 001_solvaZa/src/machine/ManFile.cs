/*
 * Reads data files for one connection and writes files back. extractFile splits the configured
 * path into folder, name and extension, and can also walk subfolders. scanFile passes each visible
 * file to readFile, which keeps files that match the name and extension pattern and that
 * Usr.parseMachine accepts. readFile reads the first PDF page's text, Excel rows loaded into DS
 * objects, or text lines, and sends each piece through writeRow. writeRow wraps the pending text
 * in newrec into a FieldColumn, lets parseMachine accept or reject it, appends accepted rows to
 * fileIn and numbers them in groups. putFile and writeFileCoded write lines back in the configured
 * character set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Spire.Pdf;
using Spire.Pdf.Texts;
using solvaZa.MSDocument;
using System.Reflection;
using solvaZa.objectTTS;
using solvaZa.objectTTS.Util;
using solvaZa.objectTTS.DB;
using System.Collections;
using solvaZa.machine.connMachine;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.CompilerServices;

namespace solvaZa.machine
{
    /// <summary>
    /// DS is the row type that ReadExcelFile fills from a spreadsheet; its public fields become the
    /// "||"-separated columns of each Excel row.
    /// </summary>
    public class ManFile<DS>
    {

        /// <summary>
        /// Compared with the connection's charSet: only US-ASCII selects the byte-wise read and
        /// write, and any other name goes through Encoding.GetEncoding.
        /// </summary>
        public const String USASCII = "US-ASCII";
        public const String ISO88591 = "ISO-8859-1";
        public const String UTF8 = "UTF-8";
        public const String UTF16BE = "UTF-16BE";
        public const String UTF16LE = "UTF-16LE";
        public const String UTF16 = "UTF-16";
        public const String UTF32BE = "UTF-32BE";
        public const String UTF32LE = "UTF-32LE";

        public static byte[] BOMUTF_8 = new byte[] { 0xEF, 0xBB, 0xBF };
        public static byte[] BOMUTF_16_LE = new byte[] { 0xFF, 0xFE };
        public static byte[] BOMUTF_16_BE = new byte[] { 0xFE, 0xFF };
        public static byte[] BOMUTF_32_LE = new byte[] { 0xFF, 0xFE, 0x00, 0x00 };
        public static byte[] BOMUTF_32_BE = new byte[] { 0x00, 0x00, 0xFE, 0xFF };

        /// <summary>
        /// Row number stamped on each output row: reset to 1 per extraction, advanced by writeRow
        /// and set to -1 before each EOF row.
        /// </summary>
        private int row;
        private ConnMachine<Fileparm> mach = null;
        /// <summary>
        /// Text of the row being built; writeRow trims it into the output and then clears it.
        /// </summary>
        private String newrec = "";
        /// <summary>
        /// Accepted rows since the last row advance, compared with the numeric filter in writeRow.
        /// </summary>
        private int rowfilter = 0;
        private String pathFile = "";
        private FileStream datRD = null;
        private StreamReader reader = null;
        private BinaryReader readerBin = null;
        private FileStream datWR = null;
        private StreamWriter writerBk = null;
        private BinaryWriter writerBin = null;
        private bool binary = false;
        private String charSet = USASCII;
        /// <summary>
        /// Starts at 2, becomes 1 when an extraction starts and 0 once any file is selected and
        /// accepted; stateFile returns it.
        /// </summary>
        private int fileState = 2;
        private Utility util = null;
        private String nameFile = "";
        private String extFile = "";
        private String fileName = "";
        private DS fieldObj = default(DS);
        private String filter = "";
        private Usr ttsUsr = null;
        /// <summary>
        /// Set from a "|TREE" suffix on pathFile; then subfolders are scanned and row names carry
        /// the folder path.
        /// </summary>
        private bool isTree = false;
        /// <summary>
        /// Holds one single-item list per accepted row, for all files matched in the current
        /// extraction.
        /// </summary>
        private ArrayList fileIn = null;

        /**
         * Managing FILE
         */
        public ManFile(ConnMachine<Fileparm> emachconn, SystemLog elogSys)
        {
            if (SignalState.isFlsecur())
            {
                this.mach = emachconn;
                // pathFile has the form folder/name.ext, optionally followed by "|TREE"; "*" may
                // stand for the name or the extension.
                pathFile = this.mach.conn.pathFile;
                charSet = this.mach.conn.charSet;
                util = new Utility();
            }
            else
                SignalState.msgBox();
        }

        /**
         * Retrieve parameters from the file
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public ArrayList extractFile(DS eField, string eFilter, Usr eTtsUsr)
        {
            fieldObj = eField;
            filter = eFilter;
            ttsUsr = eTtsUsr;
            fileIn = new ArrayList();
            fileState = 1;
            row = 1;
            rowfilter = 0;
            fileName = pathFile;
            // A path with exactly one "|" is split: "C:\data\*.txt|tree" sets isTree, ignoring
            // case. A path with no "|" or with two is used whole.
            string[] treeFile = fileName.Split('|');
            if (treeFile.Length == 2)
            {
                fileName = treeFile[0];
                isTree = treeFile[1].ToUpper().Equals("TREE");
            }
            fileName = fileName.Replace("\\", "/");
            nameFile = "";
            extFile = "";
            string dir = "/";
            int ind = 0;

            if ((ind = fileName.LastIndexOf("/")) != -1)
            {
                dir = fileName.Substring(0, ind + 1);
                fileName = fileName.Substring(ind + 1);
                ind = 0;

                // The first dot splits, so "a.b.csv" gives name "a" and extension "b.csv".
                if ((ind = fileName.IndexOf(".")) != -1)
                {
                    nameFile = fileName.Substring(0, ind);
                    extFile = fileName.Substring(ind + 1);
                }
            }

            DirectoryInfo diDir = new DirectoryInfo(dir);
            // These calls are outside any try, so a missing or unreadable top folder throws to the
            // caller.
            FileInfo[] listOfFiles = diDir.GetFiles("*.*");
            if (isTree)
            {
                // Top-level files are read first, then the subfolders depth first.
                scanFile(listOfFiles, dir);
                DirectoryInfo[] subDir = diDir.GetDirectories();
                fileExtract(listOfFiles, subDir, dir);
            }
            else
            {
                scanFile(listOfFiles, dir);
            }
            return fileIn;
        }

        // Scan the subdirectories recursively
        private void fileExtract(FileInfo[] listOfFiles, DirectoryInfo[] subDir, string dir)
        {
            // A subfolder that cannot be listed is skipped; its siblings are still scanned.
            foreach (DirectoryInfo dirSub in subDir)
            {
                try
                {
                    listOfFiles = dirSub.GetFiles("*.*");
                    string dry = dir + dirSub.Name + "/";
                    scanFile(listOfFiles, dry);
                    string atr = dirSub.Attributes.ToString();

                    // Only non-hidden subfolders are recursed into, but a hidden subfolder's own
                    // files were already read by the scanFile call above.
                    if (atr.IndexOf("Hidden") == -1 && atr.IndexOf("Directory") != -1)
                    {
                        DirectoryInfo[] subDirFn = dirSub.GetDirectories();
                        fileExtract(listOfFiles, subDirFn, dry);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // scan directory
        private void scanFile(FileInfo[] listOfFiles, string dir)
        {
            // A file that cannot be read is skipped; the rest of this directory's list is still
            // read.
            for (int j = 0; j < listOfFiles.Length; j++)
            {
                try
                {
                    FileInfo file = listOfFiles[j];
                    string atr = file.Attributes.ToString();

                    // Attributes are tested through their text form, so an entry with the Hidden
                    // or Directory flag is not read.
                    if (atr.IndexOf("Hidden") == -1 && atr.IndexOf("Directory") == -1)
                    {
                        readFile(file, dir);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Read the Record
        private void readFile(FileInfo file, string dir)
        {
            int ind = 0;
            string fileKey = file.Name;
            bool selectFile = false;
            // The extension test is a case-insensitive substring match on the whole name: extFile
            // "txt" also matches "a.txt.bak". When nameFile is "*", this test alone selects the
            // file.
            if (fileKey.ToUpper().IndexOf(extFile.ToUpper()) != -1 || extFile.Equals("*"))
            {
                selectFile = true;
                if (!nameFile.Equals("*"))
                {
                    string newFileKey = fileKey;

                    // With extension "*", everything after the first dot is replaced by "*" before
                    // the comparison, so pattern "report.*" selects "report.csv" and "Report.txt".
                    // Otherwise the full name must equal the pattern, ignoring case.
                    if (extFile.Equals("*"))
                    {
                        if ((ind = fileKey.IndexOf(".")) != -1)
                        {
                            newFileKey = newFileKey.Substring(0, ind + 1) + extFile;
                        }
                    }

                    if (!newFileKey.ToUpper().Equals(fileName.ToUpper()))
                    {
                        selectFile = false;
                    }
                }
            }

            // Rows carry the bare file name, or folder plus name in tree mode; EOF rows use the
            // bare name in every branch below.
            string fileDir = fileKey;

            if (isTree)
            {
                fileDir = dir + fileKey;
            }

            // parseMachine can reject the whole file by its name before it is opened; accepting
            // any file sets fileState to 0.
            if (selectFile && ttsUsr.parseMachine<ConnMachine<Fileparm>>(mach, fileDir))
            {
                fileState = 0;

                // The branch is chosen by the pattern's extension, not the file's, so with "*"
                // every file goes to the text branch.
                if (extFile.ToUpper().Equals("PDF"))
                {
                    PdfDocument pdf = new PdfDocument();
                    pdf.LoadFromFile(dir + fileKey);
                    // Only the first page is read.
                    PdfPageBase page = pdf.Pages[0];
                    PdfTextExtractor textExractor = new PdfTextExtractor(page);
                    PdfTextExtractOptions option = new PdfTextExtractOptions();
                    option.IsExtractAllText = true;
                    string content = textExractor.ExtractText(option);
                    string[] linhas = content.Split(new[] { '\r', '\n' });
                    newrec = "";

                    // Non-blank lines are joined into one row, each followed by "||": lines "A",
                    // "", "B" give "A||B||", and trimming in writeRow keeps the trailing bars.
                    foreach (string linha in linhas)
                    {
                        if (linha.Trim().Length > 0)
                        {
                            newrec += linha + "||";
                        }
                    }

                    writeRow(fileDir, filter, fileIn, ttsUsr);
                    newrec = "EOF";
                    row = -1;
                    writeRow(fileKey, filter, fileIn, ttsUsr);
                }
                else if (extFile.ToUpper().Equals("XLS") || extFile.ToUpper().Equals("XLSX"))
                {
                    // Both separators are '|', so "Status|OK" gives two parts and enables a test
                    // per row; any other form of filter leaves every row accepted.
                    string[] filterList = filter.Split(new[] { '|', '|' });
                    ReadExcelFile<DS> fileExcel = new ReadExcelFile<DS>(dir + fileKey);
                    List<DS> listExcel = fileExcel.getListFromExcel(fieldObj);
                    bool first = true;
                    bool isFilterOk = true;

                    // With a two-part filter, a row passes only if the field named by the first
                    // part holds the second part's value.
                    if (filterList != null && filterList.Length == 2)
                    {
                        isFilterOk = false;
                    }

                    foreach (DS obj in listExcel)
                    {
                        Type objType = obj.GetType();
                        // The public fields of DS, read by reflection, give the columns in the
                        // order GetFields returns them.
                        FieldInfo[] fields = objType.GetFields();
                        newrec = "";

                        foreach (FieldInfo fieldInfo in fields)
                        {
                            try
                            {
                                string fieldName = fieldInfo.Name;
                                // A null field value gives an empty field with its "||", so the
                                // later columns keep their places.
                                string fieldValue = Convert.ToString(objType.GetField(fieldName).GetValue(obj));
                                newrec = newrec + fieldValue + "||";
                                if (filterList != null && filterList.Length == 2)
                                {
                                    if (fieldName.Equals(filterList[0]))
                                    {
                                        isFilterOk = false;
                                        if (fieldValue.Equals(filterList[1]))
                                        {
                                            isFilterOk = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Removes the trailing "||".
                        newrec = newrec.Substring(0, newrec.Length - 2);
                        // This local hides the filter argument, so Excel rows are grouped with a
                        // count of 1 and row advances on every accepted row.
                        string filter = "1";

                        // The first element of the list is never written. Each later element that
                        // passes the filter becomes one row followed by its own EOF row.
                        if (!first & isFilterOk)
                        {
                            writeRow(fileDir, filter, fileIn, ttsUsr);
                            newrec = "EOF";
                            row = -1;
                            writeRow(fileKey, filter, fileIn, ttsUsr);
                        }

                        first = false;
                    }
                }
                else
                {
                    // US-ASCII files are read as raw bytes, one byte per char; other character
                    // sets go through readFileCoded.
                    if (charSet.Equals(USASCII))
                    {
                        try
                        {
                            datRD = File.OpenRead(dir + fileKey);
                            readerBin = new BinaryReader(datRD, Encoding.ASCII);
                            // The whole file is requested in one ReadBytes call; the next call
                            // returns no bytes and ends the loop.
                            int length = (int)datRD.Length;
                            byte[] bytes = new byte[length];
                            newrec = "";

                            while ((bytes = readerBin.ReadBytes(length)).Length != 0)
                            {

                                for (int j = 0; j < bytes.Length; j++)
                                {
                                    // Each byte is appended before the tests, so "\r" and "\n"
                                    // stay in newrec until writeRow trims them: "ab\r\ncd" yields
                                    // the rows "ab" and then, after the loop, "cd".
                                    char chr = (char)bytes[j];
                                    newrec += chr;
                                    if (!binary)
                                    {
                                        if (chr == '\r')
                                        {
                                            continue;
                                        }
                                        else if (chr == '\n')
                                        {
                                            writeRow(fileDir, filter, fileIn, ttsUsr);
                                        }
                                    }
                                    else
                                    {
                                        newrec += util.inthex(chr);
                                        if (newrec.Length >= 512)
                                        {
                                            writeRow(fileDir, filter, fileIn, ttsUsr);
                                        }
                                    }
                                }
                            }

                            if (newrec.Length > 0)
                            {
                                // A last line without a newline is written after the loop, cut to
                                // its first 512 chars.
                                if (newrec.Length >= 512)
                                {
                                    newrec = newrec.Substring(0, 512);
                                }
                                writeRow(fileDir, filter, fileIn, ttsUsr);
                            }

                            // The "EOF" marker follows only a file read to its end.
                            newrec = "EOF";
                            row = -1;
                            writeRow(fileKey, filter, fileIn, ttsUsr);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            readerBin?.Close();
                            datRD?.Close();
                        }
                    }
                    else
                    {
                        List<string> recFile = readFileCoded(dir + fileKey, charSet);
                        // A file not read to its end gives no rows and no "EOF" marker.
                        if (recFile == null) return;

                        // Lines come from readFileCoded without line endings, and each one becomes
                        // a row.
                        foreach (string record in recFile)
                        {
                            newrec = record;
                            writeRow(fileDir, filter, fileIn, ttsUsr);
                        }

                        newrec = "EOF";
                        row = -1;
                        writeRow(fileKey, filter, fileIn, ttsUsr);
                    }
                }
            }
        }

        /**
         * Read data of file according to code defined in parm
         */
        public List<string> readFileCoded(string pathFile, string charSet)
        {
            // Returns every line decoded with charSet, or null when opening or reading throws. The
            // StreamReader also honors a byte-order mark at the start of the file.
            string line = "";
            List<string> txt = new List<string>();

            try
            {
                // Throws for an unknown character set name; the catch then returns null, as for a
                // file that cannot be read to its end.
                Encoding coded = Encoding.GetEncoding(charSet);
                datRD = File.OpenRead(pathFile);
                reader = new StreamReader(datRD, coded);
                bool ch = false;
                int ind = 0;

                while ((line = reader.ReadLine()) != null)
                {
                    if (!ch)
                    {
                        byte chrByte = 0;
                        // Only the first line is examined: up to four chars at its start whose
                        // first UTF-8 byte is below 32 are stripped; the first other char ends
                        // the count, e.g. "\x02\x03AB" strips two and "A\tB" none.
                        for (int j = 0; j < 4 && j < line.Length; j++)
                        {
                            chrByte = Encoding.UTF8.GetBytes(line.Substring(j, 1))[0];

                            if (chrByte < 32)
                            {
                                ind++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        // The flag stops further stripping, so only the first line is cut.
                        line = line.Substring(ind);
                        ch = true;
                    }
                    txt.Add(line);
                }
            }
            catch (Exception)
            {
                txt = null;
            }
            finally
            {
                reader?.Close();
                datRD?.Close();
            }

            return txt;
        }

        /**
         * Select a filter
         */
        private void writeRow(string name, string filter, ArrayList fileIn, Usr ttsUsr)
        {
            // The row number is taken before the count below, so with filter "2" and row 1 the
            // rows read 1, 1, 2, 2, 3. A rejected row leaves both counters untouched, and its text
            // is still discarded.
            ArrayList record = new ArrayList();
            FieldColumn outMacCol = new FieldColumn();
            outMacCol.row = row + "";
            outMacCol.nameField = name;
            outMacCol.objField = newrec.Trim();

            if (ttsUsr.parseMachine<ConnMachine<Fileparm>>(mach, outMacCol))
            {
                record.Add(outMacCol);
                fileIn.Add(record);
                rowfilter++;

                // Once a row is accepted, filter must hold an integer; otherwise Convert.ToInt32
                // throws.
                if (rowfilter == Convert.ToInt32(filter))
                {
                    rowfilter = 0;
                    row++;
                }
            }
            newrec = "";
        }

        /**
         * Send the file to TTS
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool putFile(string nameOut, List<string> fileOut)
        {
            bool fileStated = false;

            // File.OpenWrite does not truncate, so the old file is removed first to avoid leaving
            // its longer tail.
            if (File.Exists(nameOut))
            {
                File.Delete(nameOut);
            }

            if (charSet.Equals(USASCII))
            {
                try
                {
                    datWR = File.OpenWrite(nameOut);
                    writerBk = new StreamWriter(datWR, Encoding.ASCII);
                    // The text writer and the binary writer share datWR, and each record is
                    // flushed right after it is written.
                    writerBin = new BinaryWriter(datWR, Encoding.ASCII);

                    for (int j = 0; j < fileOut.Count; j++)
                    {
                        string record = fileOut[j];
                        if (!binary)
                        {
                            writerBk.WriteLine(record);
                            writerBk.Flush();
                        }
                        else
                        {
                            // In binary mode a record holds two characters per output byte, and
                            // util.strhex converts each pair.
                            byte[] recbin = new byte[record.Length / 2];
                        
                            for (int a = 0; a < record.Length; a += 2)
                            {
                                string p = record.Substring(a, 2);
                                recbin[a / 2] = (byte)util.strhex(p);
                            }
                            writerBin.Write(recbin);
                            writerBin.Flush();
                        }
                    }
                    // Set only after every record was written; an exception leaves it false and is
                    // printed to the console.
                    fileStated = true;
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e);
                }
                finally
                {
                    try
                    {
                        writerBk.Close();
                        writerBin.Close();
                        datWR.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                int ind = fileOut.Count;
                string[] tabRec = new string[ind];
                for (int j = 0; j < ind; j++)
                {
                    tabRec[j] = fileOut[j];
                }
                fileStated = writeFileCoded(nameOut, tabRec, charSet);
            }

            return fileStated;
        }

        /**
         * Send data to the file according to code defined in parm
         */
        public bool writeFileCoded(string pathFile, string[] tabRec, string charSet)
        {
            // GetEncoding and OpenWrite run before the try, so an unknown charset name or a path
            // that cannot be opened throws out of the method instead of returning false.
            Encoding coded = Encoding.GetEncoding(charSet);
            datRD = File.OpenWrite(pathFile);
            writerBk = new StreamWriter(datRD, coded);
            bool put = false;

            try
            {
                foreach (string txt in tabRec)
                {
                    writerBk.WriteLine(txt);
                    writerBk.Flush();
                }
                put = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    writerBk.Close();
                    datWR.Close();
                }
                catch (Exception)
                {
                }
            }

            return put;
        }

        /**
         * Erase the file due to verification
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool deleteFtp(string nameDel)
        {
            // Returns false only when the file is absent; a delete that fails throws.
            if (File.Exists(nameDel))
            {
                File.Delete(nameDel);
                return true;
            }
            else
                return false;
        }

        /**
         * State of TTS file
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int stateFile()
        {
            // Reflects only the most recent extractFile call.
            return fileState;
        }
    }
}
