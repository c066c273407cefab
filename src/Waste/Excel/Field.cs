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
        public Int32 Index;
        public Field()
        {

        }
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
        public Table Owner;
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

        Line AppendLine(Line n, ref Int32 t)
        {
            if (t > 0)
            {
                if (n.Owner != null)
                {
                    bool added = false;
                    foreach (String s in n.Cells)
                    {
                        if (s != null && s.Length > 0)
                        {
                            Lines.Add(n);
                            added = true;
                            break;
                        }
                    }
                    if (!added)
                    {
                        t = 0;
                        return n;
                    }
                }
            }
            else
            {
                if (n != null)
                {
                    return n;
                }
            }
            t = 0;
            n = new Line();
            n.Owner = this;
            n.Cells = new String[Fields.Count];
            return n;
        }

        unsafe void AppendText(Line n, ref Int32 t, char* data, Int32 startPos, Int32 pos)
        {
            if (t >= Fields.Count)
            {
                return;
            }
            n.Cells[t] = new String(data, startPos, pos - startPos);
            ++t;
        }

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

        public unsafe void LoadBytes(byte* data, Int32 size)
        {
            IntPtr newData = Marshal.AllocHGlobal((size + 1) * 2);
            char* text = (char*)newData.ToPointer();
            Int32 txtCnt = UTF8.Decode(text, size + 1, data, size);
            LoadChars(text, txtCnt);
            Marshal.FreeHGlobal(newData);
        }

		public unsafe void LoadChars(char* pBytes, Int32 end)
        {
			Int32 s = 0;
			if (Fields == null || Fields.Fields == null)
			{
				Int32 fieldCnt = ParseTitle(pBytes, end);
				CreateFields(fieldCnt);
			}
			Int32 fi = 0;
			Line line = AppendLine(null, ref fi);
			if (IgnoreTitle)
			{
				line.Owner = null;
			}
			Int32 p = s;
			while (s < end)
			{
				switch (pBytes[s])
				{
					case '\t':
						{
							AppendText(line, ref fi, pBytes, p, s);
							p = s + 1;
							s = p;
						}
						break;
					case '\n':
						{
							AppendText(line, ref fi, pBytes, p, s);
							line = AppendLine(line, ref fi);
							s = s + 1;
							p = s;
						}
						break;
					case '\r':
						{
							if (s + 1 >= end)
							{
								goto E_FLAG;
							}
							AppendText(line, ref fi, pBytes, p, s);
							line = AppendLine(line, ref fi);
							if (pBytes[s + 1] == '\n')
							{
								s = s + 2;
							}
							else
							{
								s = s + 1;
							}
							p = s;
						}
						break;
					case '"':
						{
							s = s + 1;
							Int32 tmp_end = s;
							Int32 tmp_pos;
							p = tmp_end;
							tmp_pos = p;
							while (true)
							{
								if (s == end)
								{
									s = tmp_end;
									p = p - 1;
									goto E_FLAG;
								}
								if (pBytes[s] == '"')
								{
									s = s + 1;
									if (pBytes[s] != '"')
									{
										break;
									}
								}
								pBytes[tmp_end] = pBytes[s];
								s = s + 1;
								tmp_end = tmp_end + 1;
							}
							while (true)
							{
								if (pBytes[s] == 0)
								{
									s = tmp_end;
									goto E_FLAG;
								}
								switch (pBytes[s])
								{
									case '\t':
										{
											AppendText(line, ref fi, pBytes, p, tmp_end);
											s = s + 1;
											p = s;
											break;
										}
									case '\n':
										{
											AppendText(line, ref fi, pBytes, p, tmp_end);
											line = AppendLine(line, ref fi);
											s = s + 1;
											p = s;
											break;
										}
									case '\r':
										{
											if (s + 1 >= end)
											{
												s = tmp_end;
												goto E_FLAG;
											}
											AppendText(line, ref fi, pBytes, p, tmp_end);
											line = AppendLine(line, ref fi);
											if (pBytes[s + 1] == '\n')
											{
												s = s + 2;
											}
											else
											{
												s = s + 1;
											}
											p = s;
											break;
										}
									default:
										{
											pBytes[tmp_end] = pBytes[s];
											s = s + 1;
											tmp_end = tmp_end + 1;
											continue;
										}
								}
								break;
							}
						}
						break;
					default:
						{
							for (s = s + 1; s < end; ++s)
							{
								switch (pBytes[s])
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
			if (p < s)
			{
				AppendText(line, ref fi, pBytes, p, s);
			}
			AppendLine(line, ref fi);
			return;
        }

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
