/*
 * Loads tab-separated text tables into memory as columns and rows of string cells, and writes
 * single cells back in the same quoting style. Table.LoadJson reads a JSON descriptor whose
 * "fields" array defines the columns and whose "files" array lists text files under a root path.
 * Each file goes through LoadText, LoadBytes and LoadChars, which append rows to the same Lines
 * list. When no columns are defined beforehand, LoadChars counts them from the tab-split first
 * line. Each row's cell array has Fields.Count slots, extra cells are dropped, and rows whose
 * cells are all empty are not kept.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using LitJson;

namespace Waste.Excel
{
    public class Field
    { 
        public string Name;
        /// <summary>
        /// Position of this column in FieldSet.Fields and in each row's Cells.
        /// </summary>
        public Int32 Index;
        public Field()
        {

        }
        /// <summary>
        /// Linear search returning the position of the first field whose Name matches exactly, or
        /// -1; with duplicate names the later ones are never found.
        /// </summary>
        public static Int32 FindField(Field[] fields, string name)
        {
            Int32 fieldSize = fields.Length;
            for (Int32 i = 0; i < fieldSize; ++i)
            {
                if (fields[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }
    }
    public class FieldSet
    {
        public Field[] Fields;
        /// <summary>
        /// Maps each column name to all fields carrying it, in column order, since a descriptor may
        /// repeat a name.
        /// </summary>
        public Dictionary<string, Field[]> NameFields;
        public Field IdField; 
        public FieldSet()
        { 
        }

        public Int32 Count
        {
            get
            {
                return Fields.Length;
            }
        }

        /// <summary>
        /// Returns null for a null or empty name; any other name must be a key of NameFields,
        /// otherwise the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public Field[] this[string name]
        {
            get
            {
                if (String.IsNullOrEmpty(name))
                {
                    return null;
                }
                return NameFields[name];
            }
        }
    }
    public class Line
    {
        /// <summary>
        /// Set to the owning table for data rows; LoadChars clears it on the title row so
        /// AppendLine drops that row instead of adding it.
        /// </summary>
        public Table Owner;
        /// <summary>
        /// One slot per column, in column order; cells missing from a short row stay null.
        /// </summary>
        public string[] Cells;
        public Line()
        {

        }
        
        public string this[Int32 idx]
        {
            get
            {
                return Cells[idx];
            }
        }
    }
    public class Table
    {
        public FieldSet Fields = new FieldSet();
        public List<Line> Lines = new List<Line>();
        /// <summary>
        /// When true, the first line of every loaded text file is treated as a header and not added
        /// to Lines.
        /// </summary>
        public bool IgnoreTitle = true;
        public Table()
        {
        }

        public Line this[Int32 idx]
        {
            get
            {
                return Lines[idx];
            }
        }

        /// <summary>
        /// Rebuilds Fields from the descriptor, then loads each listed file in order. Returns false
        /// on missing descriptor text, on the first file that fails, or on any exception, which is
        /// logged; rows from files loaded before a failure stay in Lines.
        /// </summary>
        public bool LoadJson(string uri, string rootPath)
        {
            try
            {
                String txt = AssetBundleManager.ABLoadText(uri, ".json");
                if (String.IsNullOrEmpty(txt))
                {
                    return false;
                }
                JsonData json = JsonMapper.ToObject(txt);
                JsonData fields = json["fields"];
                Int32 fieldSize = fields.Count;
                Fields.Fields = new Field[fieldSize];
                Fields.NameFields = new Dictionary<string, Field[]>(fieldSize);
                for (Int32 i = 0; i < fieldSize; ++i)
                {
                    JsonData field = fields[i];
                    Field f = new Field();
                    f.Index = i;
                    f.Name = field["name"].ToString();
                    Fields.Fields[i] = f;
                    Field[] nameFields = GCOptimize.X_TryGetValue(Fields.NameFields, f.Name);
                    // A repeated name grows its array by one, so columns a, b, a map "a" to the
                    // fields at indices 0 and 2.
                    if (nameFields == null)
                    {
                        nameFields = new Field[] { f };
                    }
                    else
                    {
                        Field[] newFields = new Field[nameFields.Length + 1];
                        Array.Copy(nameFields, newFields, nameFields.Length);
                        newFields[nameFields.Length] = f;
                        nameFields = newFields;
                    }
                    Fields.NameFields[f.Name] = nameFields;
                }

                JsonData files = json["files"];
                Int32 fileCnt = files.Count;
                for (Int32 i = 0; i < fileCnt; ++i)
                {
                    String file = files[i].ToString();
                    // rootPath is prefixed as is, so it must already end with a separator if one
                    // is needed.
                    String txtPath = rootPath + file;
                    if (!LoadText(txtPath))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (System.Exception e)
            {
                FWDebugUtil.LogError("MB: json to object error {0}", e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Counts columns as the tab-separated pieces of the first line, up to the first CR or LF;
        /// e.g. id\tname\tcount followed by CR LF gives 3, and an empty first line gives 1.
        /// </summary>
        unsafe Int32 ParseTitle(char* data, Int32 end)
        {
            Int32 i = 0;
            for (; i < end; ++i)
            {
                if (data[i] == (Char)10 || data[i] == (Char)13)
                {
                    break;
                }
            }
            String title = new String(data, 0, i);
            String[] fields = title.Split(new char[] { '\t' });

            return fields.Length;
        }

        /// <summary>
        /// Called after a row's cells are written, with cellIndex telling how many were. A row with
        /// cells and a non-null Owner is added only if some cell is non-empty; otherwise the same
        /// object is reused with cellIndex reset, which is harmless because its cells are null or
        /// empty. A row with cells and a null Owner (the title) is dropped. With cellIndex 0 the
        /// current object is kept, and a null line on the first call yields a fresh row owned by
        /// this table with Fields.Count null cells.
        /// </summary>
        Line AppendLine(Line line, ref Int32 cellIndex)
        {
            if (cellIndex > 0)
            {
                if (line.Owner != null)
                {
                    bool added = false;
                    foreach (String s in line.Cells)
                    {
                        if (s != null && s.Length > 0)
                        {
                            Lines.Add(line);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        cellIndex = 0;
                        return line;
                    }
                }
            }
            else
            {
                if (line != null)
                {
                    return line;
                }
            }
            cellIndex = 0;
            line = new Line();
            line.Owner = this;
            line.Cells = new String[Fields.Count];
            return line;
        }

        /// <summary>
        /// Stores data[startPos, pos) as the next cell; once cellIndex reaches Fields.Count,
        /// further cells of the row are ignored and cellIndex stops growing.
        /// </summary>
        unsafe void AppendText(Line line, ref Int32 cellIndex, char* data, Int32 startPos, Int32 pos)
        {
            if (cellIndex >= Fields.Count)
            {
                return;
            }
            line.Cells[cellIndex] = new String(data, startPos, pos - startPos);
            ++cellIndex;
        }

        /// <summary>
        /// Creates cnt unnamed columns indexed 0 to cnt-1; NameFields is not rebuilt, so only
        /// positional access applies.
        /// </summary>
        public void CreateFields(Int32 cnt)
        {
            Fields.Fields = new Field[cnt];
            for (Int32 i = 0; i < cnt; ++i)
            {
                Field f = new Field();
                f.Index = i;
                f.Name = String.Empty;
                Fields.Fields[i] = f;
            }
        }

        /// <summary>
        /// Writes one cell in the format LoadChars reads. Null or empty writes nothing, and NUL
        /// characters are dropped. A cell with no tab, CR, LF or quote is written bare; otherwise
        /// it is wrapped in quotes with each inner quote doubled, so a"b is written as "a""b".
        /// </summary>
        public static void WriteCell(System.IO.StreamWriter sw, String ctx)
        {
            if (ctx == null || ctx.Length == 0)
            {
                return;
            }

            char[] data = ctx.ToCharArray();
            Int32 startPos = 0;
            Int32 i = 0;
            Int32 end = data.Length;
            for (; i < end; ++i)
            {
                switch (data[i])
                {
                    case '\0':
                        {
                            if (startPos < i)
                            {
                                sw.Write(data, startPos, i - startPos);
                            }
                            startPos = i + 1;
                        }
                        break;
                    case '\t':
                    case '\r':
                    case '\n':
                    case '"':
                        goto NEW_STR;
                    default:
                        break;
                }
            }
            // The first pass wrote only text that came before NUL characters, so the quoted pass
            // restarts at startPos, the first character not yet written.
            NEW_STR:
            if (i == end)
            {
                if (startPos < i)
                {
                    sw.Write(data, startPos, i - startPos);
                }
                return;
            }
            sw.Write('"');
            i = startPos;
            for (; i < end; ++i)
            {
                if (data[i] == '\0')
                {
                    if (startPos < i)
                    {
                        sw.Write(data, startPos, i - startPos);
                    }
                    startPos = i + 1;
                }
                else if (data[i] == '"')
                {
                    if (startPos < i)
                    {
                        sw.Write(data, startPos, i - startPos);
                    }
                    sw.Write('"');
                    sw.Write('"');
                    startPos = i + 1;
                }
            }
            if (startPos < i)
            {
                sw.Write(data, startPos, i - startPos);
            }
            sw.Write('"');
        }

        /// <summary>
        /// The buffer holds size + 1 UTF-16 chars; valid UTF-8 never decodes to more chars than it
        /// has bytes, so the text fits. The char count returned by UTF8.Decode becomes the parse
        /// length, and the buffer is freed after parsing.
        /// </summary>
        public unsafe void LoadBytes(byte* data, Int32 size)
        {
            IntPtr newData = Marshal.AllocHGlobal((size + 1) * 2);
            char* text = (char*)newData.ToPointer();
            Int32 txtCnt = UTF8.Decode(text, size + 1, data, size);
            LoadChars(text, txtCnt);
            Marshal.FreeHGlobal(newData);
        }

		/// <summary>
		/// Quoted cells are unescaped by compacting characters within pChars, so the caller's
		/// buffer is modified.
		/// </summary>
		public unsafe void LoadChars(char* pChars, Int32 end)
        {
			Int32 pos = 0;
			// Columns set by LoadJson or an earlier load are kept, so each row of later text is
			// cut or padded to that count.
			if (Fields == null || Fields.Fields == null)
			{
				Int32 fieldCnt = ParseTitle(pChars, end);
				CreateFields(fieldCnt);
			}
			Int32 cellIndex = 0;
			Line line = AppendLine(null, ref cellIndex);
			// Clearing Owner on the first row object marks the title row for AppendLine to drop.
			if (IgnoreTitle)
			{
				line.Owner = null;
			}
			Int32 cellStart = pos;
			while (pos < end)
			{
				switch (pChars[pos])
				{
					case '\t':
						{
							AppendText(line, ref cellIndex, pChars, cellStart, pos);
							cellStart = pos + 1;
							pos = cellStart;
						}
						break;
					// LF ends both the cell and the row.
					case '\n':
						{
							AppendText(line, ref cellIndex, pChars, cellStart, pos);
							line = AppendLine(line, ref cellIndex);
							pos = pos + 1;
							cellStart = pos;
						}
						break;
					// CR also ends the row, and a CR LF pair counts as one break; a CR as the last
					// character is left to the end handling, which stores the pending cell without
					// it.
					case '\r':
						{
							if (pos + 1 >= end)
							{
								goto E_FLAG;
							}
							AppendText(line, ref cellIndex, pChars, cellStart, pos);
							line = AppendLine(line, ref cellIndex);
							if (pChars[pos + 1] == '\n')
							{
								pos = pos + 2;
							}
							else
							{
								pos = pos + 1;
							}
							cellStart = pos;
						}
						break;
					// Content is copied leftwards over itself from just after the opening quote,
					// with a doubled quote collapsing to one, so [cellStart, tmp_end) holds the
					// unescaped text; "a""b" yields a"b.
					case '"':
						{
							pos = pos + 1;
							Int32 tmp_end = pos;
							Int32 tmp_pos;
							cellStart = tmp_end;
							tmp_pos = cellStart;
							while (true)
							{
								// Without a closing quote, the cell runs to the end of the text
								// and keeps its opening quote, since cellStart steps back onto it.
								if (pos == end)
								{
									pos = tmp_end;
									cellStart = cellStart - 1;
									goto E_FLAG;
								}
								if (pChars[pos] == '"')
								{
									pos = pos + 1;
									if (pChars[pos] != '"')
									{
										break;
									}
								}
								pChars[tmp_end] = pChars[pos];
								pos = pos + 1;
								tmp_end = tmp_end + 1;
							}
							// After the closing quote, characters up to the next tab, CR or LF are
							// appended to the unescaped text, so "ab"c gives abc; a NUL character
							// is treated as the end of the text.
							while (true)
							{
								if (pChars[pos] == 0)
								{
									pos = tmp_end;
									goto E_FLAG;
								}
								switch (pChars[pos])
								{
									case '\t':
										{
											AppendText(line, ref cellIndex, pChars, cellStart, tmp_end);
											pos = pos + 1;
											cellStart = pos;
											break;
										}
									case '\n':
										{
											AppendText(line, ref cellIndex, pChars, cellStart, tmp_end);
											line = AppendLine(line, ref cellIndex);
											pos = pos + 1;
											cellStart = pos;
											break;
										}
									case '\r':
										{
											if (pos + 1 >= end)
											{
												pos = tmp_end;
												goto E_FLAG;
											}
											AppendText(line, ref cellIndex, pChars, cellStart, tmp_end);
											line = AppendLine(line, ref cellIndex);
											if (pChars[pos + 1] == '\n')
											{
												pos = pos + 2;
											}
											else
											{
												pos = pos + 1;
											}
											cellStart = pos;
											break;
										}
									default:
										{
											pChars[tmp_end] = pChars[pos];
											pos = pos + 1;
											tmp_end = tmp_end + 1;
											continue;
										}
								}
								break;
							}
						}
						break;
					// Advances to the next tab, CR or LF and jumps back without consuming it, so
					// the delimiter case above stores [cellStart, pos); reaching the end leaves
					// the loop for the end handling.
					default:
						{
							for (pos = pos + 1; pos < end; ++pos)
							{
								switch (pChars[pos])
								{
									case '\t':
									case '\r':
									case '\n':
										goto N_FLAG;
								}
							}
						}
						break;
				}
				N_FLAG:;
			}
			E_FLAG:;
			// Stores the text after the last delimiter, e.g. the y in x\ty with no final newline;
			// an empty tail, as after a final tab or newline, adds nothing.
			if (cellStart < pos)
			{
				AppendText(line, ref cellIndex, pChars, cellStart, pos);
			}
			// Commits the last row; if the text ended with a newline, cellIndex is already 0 and
			// nothing more is added.
			AppendLine(line, ref cellIndex);
			return;
        }

        /// <summary>
        /// Parses raw bytes either from a managed array, pinned while parsing, or from an unmanaged
        /// pointer, and the raw data is disposed on every path. A negative byte count gives false;
        /// otherwise it returns true.
        /// </summary>
        public unsafe bool LoadText(string uri)
        {
            RawData textData = AssetBundleManager.ABLoadRaw(uri, ".txt");
            try
            {
                Int32 end = textData.byteCount;
                if (end < 0)
                {
                    return false;
                }
                if (textData.data != null)
                {
                    fixed (byte* pBytes = textData.data)
                    {
                        LoadBytes(pBytes, end);
                    }
                }
                else
                {
                    byte* pBytes = (byte*)textData.raw.ToPointer();
                    LoadBytes(pBytes, end);
                }
            }
            finally
            {
                textData.Dispose();
            }
            return true;
        }
    }
}
