/*
 * Rewrites an Excel file as one sheet that holds its stored rows plus new ones, or with one
 * matching row updated. setListFromExcel reads every sheet of the current file through
 * ReadExcelFile into objects of the row type. When a filter is given, it looks for the first
 * stored row whose fields equal the filter's string fields and overwrites that row with rowList's
 * first element; otherwise it appends all of rowList. The combined rows are written from cell A1
 * into a new workbook through Excel interop, saved beside the file, and then moved over it.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace solvaZa.MSDocument
{
    /// <typeparam name="DS">List Class Type</typeparam>
    /// <typeparam name="FS">Filter Class Type</typeparam>
    public class WriteExcelFile<DS, FS>
    {
        private string FILE_PATH = "";

        private ReadExcelFile<DS> readFile = null;

        public WriteExcelFile(string filePath)
        {
            FILE_PATH = filePath;
            readFile = new ReadExcelFile<DS>(FILE_PATH);
        }

        /// <summary>
        /// rowList must hold at least one element, because its first element gives the row type
        /// used to read the file and is the value copied into a matched row. An empty list throws
        /// at rowList[0] before any file is touched.
        /// </summary>
        public void setListFromExcel(string nameSheet, List<DS> rowList, FS filter)
        {
            DS first = rowList[0];
            Type myType = first.GetType();
            FieldInfo[] myFieldInfo = myType.GetFields();

            // A missing file is read as empty; a file that cannot be read stops the write here.
            List<DS> fileList = File.Exists(FILE_PATH) ? readFile.getListFromExcel(first) : new List<DS>();
            // isExist ends true only when a stored row matched the filter, and then rowList is not
            // appended. An empty or missing file leaves it false, so the rows are added.
            bool isExist = true;

            if (fileList.Count() == 0)
            {
                isExist = false;
            }

            if (filter != null)
            {
                Type filterType = filter.GetType();
                FieldInfo[] filterFieldInfo = filterType.GetFields();

                List<string> searchValues = new List<string>();
                List<string> searchKeys = new List<string>();
                // searchValues and searchKeys stay paired by index. Only filter fields whose value
                // casts to string are kept. A field of another type throws the cast and is
                // skipped, while a null string is kept as null.
                foreach (FieldInfo f in filterFieldInfo)
                {
                    try
                    {
                        string value = (string)filterType.GetField(f.Name).GetValue(filter);
                        searchValues.Add(value);
                        searchKeys.Add(f.Name);
                    }
                    catch (Exception e)
                    {

                    }
                }

                // Each row resets isExist to true and clears it when any field differs from the
                // filter, so a filter with no usable string fields matches the first stored row. A
                // key the row type lacks, or a null filter value, throws and is caught below as no
                // match.
                foreach (DS rowData in fileList)
                {
                    try
                    {
                        isExist = true;
                        for (int i = 0; i < searchKeys.Count(); i++)
                        {
                            string key = searchKeys[i];
                            string value = (string)myType.GetField(key).GetValue(rowData);
                            if (!searchValues[i].Equals(value))
                            {
                                isExist = false;
                            }
                        }

                        if (isExist)
                        {
                            // Every public field of first is copied into the matched row, so only
                            // rowList's first element is applied and its other elements are not
                            // written. The break keeps isExist true.
                            foreach (FieldInfo f in myFieldInfo)
                            {
                                object data = myType.GetField(f.Name).GetValue(first);
                                myType.GetField(f.Name).SetValue(rowData, data);
                            }

                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A row that cannot be compared with the filter does not match it.
                        isExist = false;
                    }
                }
            }
            else
            {
                // Without a filter, rowList is always appended.
                isExist = false;
            }

            Microsoft.Office.Interop.Excel.Application oXL;
            Microsoft.Office.Interop.Excel._Workbook oWB;
            Microsoft.Office.Interop.Excel._Worksheet oSheet;
            Microsoft.Office.Interop.Excel.Range oRng;

            // 엑셀 오브젝트의 생성
            oXL = new Microsoft.Office.Interop.Excel.Application();
            // A fresh workbook with one renamed sheet receives all rows, so rows read from several
            // sheets of the old file end up together on this sheet.
            oWB = oXL.Workbooks.Add();
            oSheet = oWB.ActiveSheet;
            oSheet.Name = nameSheet;
            oRng = oSheet.UsedRange;

            // excelData maps a running row index, as a string, to that row's field values. Stored
            // rows take indices from 0, and appended rows follow them. A field whose read fails
            // leaves null in its slot.
            Dictionary<string, object[]> excelData = new Dictionary<string, object[]>();
            int rowIndex = 0;

            for (int i = 0; i < fileList.Count(); i++)
            {
                DS rowData = fileList.ElementAt(i);
                object[] data = new object[myFieldInfo.Length];
                for (int j = 0; j < myFieldInfo.Length; j++)
                {
                    try
                    {
                        data[j] = myType.GetField(myFieldInfo[j].Name).GetValue(rowData);
                    }
                    catch (Exception e)
                    {

                    }
                }

                excelData[rowIndex + ""] = data;
                rowIndex++;
            }

            if (!isExist)
            {
                for (int i = 0; i < rowList.Count(); i++)
                {
                    DS rowData = rowList.ElementAt(i);
                    object[] data = new object[myFieldInfo.Length];
                    for (int j = 0; j < myFieldInfo.Length; j++)
                    {
                        try
                        {
                            data[j] = myType.GetField(myFieldInfo[j].Name).GetValue(rowData);
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    excelData[rowIndex + ""] = data;
                    rowIndex++;
                }
            }


            List<String> rows = excelData.Keys.ToList<string>();

            int rowMax = 0; // 정렬된 list 형태라면 원래는 제일 아래에 쓰면 되겠지만현재는 무조건 []를 사용하기에, index를 통해서만 처리해야한다.

            // rowMax and colMax start at 1 to match Excel's 1-based cells. The n-th key taken from
            // rows lands on sheet row n, and slot j of its array lands in column j+1; for example,
            // five rows fill sheet rows 1 to 5.
            foreach (String row in rows)
            {
                rowMax += 1;
                Object[] col = excelData[row];
                int colMax = 0;

                foreach (Object c in col)
                {
                    colMax += 1;
                    oSheet.Cells[rowMax, colMax] = c;
                }
            }

            // 해당 엑셀파일 저장
            // The workbook is saved beside the file under a new name, which replaces the file only
            // once saved; a failed save leaves the original as it was and reaches the caller.
            string newPath = FILE_PATH + ".new" + Path.GetExtension(FILE_PATH);
            try
            {
                // A new file left by an earlier failed save goes first, as Excel asks before it
                // overwrites a file.
                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                }
                // For a FILE_PATH of data.xlsx, newPath is data.xlsx.new.xlsx.
                oWB.SaveAs(newPath,
                           Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                           Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing,
                           Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            finally
            {
                // A failed release does not undo a save.
                try
                {
                    // These calls have no null checks because every object was assigned before the
                    // try began.
                    Marshal.ReleaseComObject(oRng);
                    Marshal.ReleaseComObject(oSheet);
                    oWB.Close(Type.Missing, Type.Missing, Type.Missing);
                    Marshal.ReleaseComObject(oWB);
                    oXL.Quit();
                    Marshal.ReleaseComObject(oXL);
                }
                catch (Exception e)
                {

                }
            }

            // The original is deleted first because File.Move throws when its destination exists.
            // If the move then fails, the rows survive only under newPath.
            if (File.Exists(FILE_PATH))
            {
                File.Delete(FILE_PATH);
            }
            File.Move(newPath, FILE_PATH);
        }
    }
}
