using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


using System.Reflection;

///
///결과물을 Class로 받아오는 것으로 수정
///
namespace solvaZa.MSDocument
{
    /// <summary>
    /// Excel File 데이터를 List로 변환하도록 함.
    /// </summary>
    /// <typeparam name="DS">List Class Type</typeparam>
    public class ReadExcelFile<DS>
    {
        private string FILE_PATH = "";

        public ReadExcelFile(string filePath)
        {
            FILE_PATH = filePath;
        }

        /// <summary>
        /// Builds one DS per used-range row of every sheet, in sheet order; rowFile only supplies
        /// the runtime type, so DS needs a parameterless constructor for Activator.
        /// </summary>
        public List<DS> getListFromExcel(DS rowFile)
        {
            Type myType = rowFile.GetType();
            // Public fields in reflection order map to the cells left to right; an empty cell
            // leaves its field at its default, so the later values keep their fields.
            FieldInfo[] myFieldInfo = myType.GetFields();

            List<DS> returnList = new List<DS>();

            Microsoft.Office.Interop.Excel.Application oXL = null;
            Workbook oWB = null;
            Worksheet oSheet = null;
            Range oRng = null;

            try
            {
                // 엑셀 오브젝트의 생성
                oXL = new Microsoft.Office.Interop.Excel.Application();
                // 해당 엑셀 파일을 엶
                oWB = oXL.Workbooks.Open(FILE_PATH);

                int SheetCount = oWB.Worksheets.Count;
                // Interop collections are 1-based, hence sheetNumber + 1.
                for (int sheetNumber = 0; sheetNumber < SheetCount; sheetNumber++)
                {
                    //활성화된 시트 핸들 가져오기
                    oSheet = (Microsoft.Office.Interop.Excel.Worksheet)oWB.Sheets[sheetNumber + 1];
                    oRng = oSheet.UsedRange;

                    int rows = oRng.Rows.Count;
                    int columns = oRng.Columns.Count;

                    // Row 1 is read as data, so a header row becomes a record too.
                    for (int rowNumber = 1; rowNumber <= rows; rowNumber++)
                    {
                        var index = 0;
                        var colVal = (DS)Activator.CreateInstance(myType);
                        for (int j = 1; j <= columns; j++)
                        {
                            dynamic cell = oRng.Cells[rowNumber, j];

                            //값이 없을때 예외처리
                            if (cell != null && cell.Value2 != null)
                            {
                                var numberFormat = cell.NumberFormat;
                                object ovalue = cell.Value2;
                                var typeName = ovalue.GetType().ToString();
                                var fieldType = myFieldInfo[index].FieldType.ToString();

                                // Any non-string cell value, such as a double from Value2, is
                                // stored via ToString, so fields other than string must accept a
                                // string or SetValue throws.
                                if (typeName.IndexOf("String") != -1 &&
                                    fieldType.IndexOf("String") != -1)
                                {
                                    myFieldInfo[index].SetValue(colVal, ovalue);
                                }
                                else
                                {
                                    myFieldInfo[index].SetValue(colVal, ovalue.ToString());
                                }
                            }
                            index++;

                            // Stops once every field is filled; extra columns in the row are
                            // ignored.
                            if (index > myFieldInfo.Length - 1)
                            {
                                break;
                            }
                        }

                        // Rows with no values still add a record whose fields keep their defaults.
                        returnList.Add(colVal);
                    }
                }
            }
            finally
            {
                // Excel is closed and released also when opening or reading fails, and that
                // failure reaches the caller; a failed release does not undo a read.
                try
                {
                    if (oRng != null) Marshal.ReleaseComObject(oRng);
                    if (oSheet != null) Marshal.ReleaseComObject(oSheet);

                    if (oWB != null)
                    {
                        oWB.Close();
                        Marshal.ReleaseComObject(oWB);
                    }

                    if (oXL != null)
                    {
                        oXL.Quit();
                        Marshal.ReleaseComObject(oXL);
                    }
                }
                catch (Exception e)
                {
                }
            }

            return returnList;
        }
    }
}
