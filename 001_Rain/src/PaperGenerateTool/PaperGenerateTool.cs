/*
 * Plain data types used when turning question HTML into paper content: an image reference, a table
 * cell, the combined parse result, an option, and a blank's scoring settings. HtmlParseResult
 * holds text that contains placeholder IDs. Those IDs key its image and table dictionaries, and
 * TableDataList and TableRectData share keys: one holds a table as text, the other its rows of
 * sized cells. The print and to-string methods dump this content, and Clear empties it for reuse.
 * All sizes are kept as strings.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.IO;

namespace Rain.PaperGenerateTool
{
    //输入html信息
    public class ImageInfo
    {
        public ImageInfo(string _src, string _width, string _height)
        {
            src = _src;
            width = _width;
            height = _height;
        }

        public string src = "";
        public string width = "";
        public string height = "";
    }

    public class CellInfo
    {
        public CellInfo(string _content, string _width, string _height)
        {
            content = _content;
            width  = _width;
            height = _height;
        }
        public string content = "";
        public string width = "";
        public string height = "";
    }

    public class HtmlParseResult
    {

        //文本信息
        public string TextContent = "";
        //图片信息。key：图片占位ID；value：图片相对路径、图片宽度、图片高度
        public Dictionary<int, ImageInfo> ImagePath = new Dictionary<int, ImageInfo>();
        //表格信息 key：表格占位符ID，value：表格数据
        public Dictionary<int, string> TableDataList = new Dictionary<int, string>();
        /// <summary>
        /// key：表格ID，value：<宽度，高度，内容>的列表，与TableDataList一一对应
        /// </summary>
        public Dictionary<int, List<List<CellInfo>>> TableRectData = new Dictionary<int, List<List<CellInfo>>>();

        /// <summary>
        /// Writes the same text, image and table data as HtmlParseResultToString to the console,
        /// but without the per-cell table rows.
        /// </summary>
        public void PrintHtmlParseResult()
        {
            Console.WriteLine(string.Format("TextContent:{0}", TextContent));
            Console.WriteLine("Images:");
            foreach (var item in ImagePath)
            {
                Console.WriteLine(string.Format("[ID: {0}, Path:{1}, Width: {2}, Height: {3}]", item.Key, item.Value.src, item.Value.width, item.Value.height));
            }
            Console.WriteLine("Talbes:");
            foreach (var data in TableDataList)
            {
                Console.WriteLine(string.Format("[ID: {0} \n TalbeData: \n{1}]", data.Key, data.Value));
            }
        }

        public String HtmlParseResultToString()
        {
            var str = string.Format("TextContent:{0}\n", TextContent);
            str += "Images:\n";
            foreach (var item in ImagePath)
            {
                str += string.Format("[ID: {0}, Path:{1}, Width: {2}, Height: {3}]\n", item.Key, item.Value.src, item.Value.width, item.Value.height);
            }
            str += "Talbes:\n";
            foreach (var data in TableDataList)
            {
                str += string.Format("[ID: {0} \n TalbeData: \n{1}]\n", data.Key, data.Value);
                str += "rect_data:\n";
                // Indexes TableRectData with each TableDataList key, so a table ID present only in
                // TableDataList throws KeyNotFoundException; the two dictionaries must be filled
                // together.
                foreach (List<CellInfo> rect_data in TableRectData[data.Key])
                {
                    if (rect_data.Count > 0)
                    {
                        // Cells are joined with '|' and only the last one ends the line, so cells
                        // A, B, C give A|B|C followed by a newline. Rows with no cells are skipped
                        // entirely.
                        for (int cell_i = 0; cell_i < rect_data.Count - 1; cell_i++)
                            str += string.Format("<width={0}, height={1} cell> {2} </cell>", rect_data[cell_i].width, rect_data[cell_i].height, rect_data[cell_i].content) + "|";
                        str += string.Format("<width={0}, height={1} cell> {2} </cell>\n", rect_data[rect_data.Count - 1].width, rect_data[rect_data.Count - 1].height, rect_data[rect_data.Count - 1].content);
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Writes each cell followed by a comma, one row per line, so [[a,b],[c]] gives
        /// "a,b,\nc,\n". It neither reads nor changes this object's fields.
        /// </summary>
        public String TableDataListToString(List<List<String>> data)
        {
            String str = "";
            foreach (List<String> row in data)
            {
                foreach (String cell in row)
                {
                    str += cell + ",";
                }
                str += "\n";
            }
            return str;
        }

        /// <summary>
        /// Empties the dictionaries in place rather than replacing them, so code holding references
        /// to them sees the cleared state.
        /// </summary>
        public void Clear()
        {
            this.TextContent = "";
            this.ImagePath.Clear();
            this.TableDataList.Clear();
            this.TableRectData.Clear();
        }
    }

    //用来管理试卷中需要的选项对象
    public class QueOption
    {
        public QueOption(string _title, string _content)
        {
            title = _title;
            content = _content;
        }

        public string title = "";
        public string content = "";

        public void Clear()
        {
            title = content = "";
        }

        /// <summary>
        /// Counts as empty only when both title and content are null or empty; an option with a
        /// title but no content is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(title) && string.IsNullOrEmpty(content);
        }

        /// <summary>
        /// Comparison for List.Sort: a null option sorts before any non-null one, and two nulls are
        /// equal. Non-null options are ordered by title using string.CompareTo, which is
        /// culture-sensitive.
        /// </summary>
        public static int CompareQueOptionByTitle(QueOption x, QueOption y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    // A null title on x throws NullReferenceException, while a null title on y
                    // alone makes x compare greater.
                    return x.title.CompareTo(y.title);
                }
            }
        }
    }

    public class QueBlank{
        public QueBlank()
        {
            Answers = new List<string>();
            // The score starts at -1. BlankInfo turns any score of zero or below into 0 when it
            // copies a blank.
            Score = -1;
        }
        public int Num;
        public float Score;
        public List<string> Answers;
        public bool CaseSensitive;//答案区分大小写
        public bool FuzzyMatch;//答案模糊匹配
    }
}
