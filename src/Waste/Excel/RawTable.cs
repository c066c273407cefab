/*
 * Loads tab-separated table files into native memory as a linked list of rows of text cells.
 * Column definitions come from a JSON description (LoadJson), a config object (LoadConfig) or,
 * when none are set, from the tab count of the first line (LoadChars via ParseTitle). Each file's
 * bytes are decoded from UTF-8 into a chunk of the table's TinyNativeHeap, then LoadChars splits
 * them with the same quoting and line-break rules as Parser.Parse, passing cells to AppendText and
 * row ends to AppendLine. LoadCell hands the assets to a Dict parser instead. Dispose disposes the
 * heap that holds the decoded text.
 */
using System;

using System.Collections.Generic;

namespace Waste.Excel
{
	public partial struct RawText
	{
		/// <summary>
		/// Start of the cell's chars; mSize is its length in chars.
		/// </summary>
		public unsafe char* mData;

		public int mSize;

		public unsafe RawText* Copy(TinyNativeHeap heap)
		{
			return RawText.Create(heap, this.mData, this.mSize);
		}
	}

	/// <summary>
	/// Row node: mNext links to the following row, and mTexts points at mCount consecutive RawText
	/// cells.
	/// </summary>
	public struct RawLine
	{
		public unsafe void* mNext;

		public unsafe void* mTexts;

		public int mCount;

		public unsafe RawText* GetText(int i)
		{
			// Indexes at or past mCount give null rather than reading beyond the row's cells.
			if (i >= this.mCount)
			{
				return null;
			}
			return (RawText*)this.mTexts + i;
		}

		public unsafe RawLine* GetNext()
		{
			return (RawLine*)this.mNext;
		}
	}

	public partial class RawTable : IDisposable
	{
		public partial class Dict : Parser
		{
			/// <summary>
			/// Pairs an int id with a row pointer.
			/// </summary>
			public struct IdRawLine
			{
				public int id;

				public unsafe RawLine* line;
			}

			public RawTable mTable;

			public unsafe RawTable.Dict.IdRawLine* mItems;

			public int mCount;

			public int mIdCol = -1;

			public int mTitleIndex;

			public unsafe RawText* mTexts;

			public int mTextCount;

			public int mTextIndex;

			public int[] mMapping;

			public string mFileUri;
		}

		/// <summary>
		/// Every chunk that the load methods decode text into comes from this heap, and Dispose
		/// disposes it; pointers into decoded text belong to it.
		/// </summary>
		private TinyNativeHeap mHeap = new TinyNativeHeap();

		public FieldSet Fields = new FieldSet();

		/// <summary>
		/// When true, LoadChars sets mTitleSize to 1.
		/// </summary>
		public bool IgnoreTitle = true;

		private unsafe RawLine* mTail;

		/// <summary>
		/// First row of the list; later rows are reached through RawLine.GetNext.
		/// </summary>
		public unsafe RawLine* mHead;

		public int mCount;

		private int mTitleSize;

		/// <summary>
		/// Null or empty input returns at once. Exceptions from Dict.Load are logged and swallowed,
		/// so the caller gets no failure signal.
		/// </summary>
		public void LoadCell(RawAsset[] files)
		{
			if (files == null || files.Length == 0)
			{
				return;
			}
			try
			{
				RawTable.Dict dict = new RawTable.Dict();
				dict.Load(this, files);
			}
			catch (Exception exception)
			{
				FWDebugUtil.LogError("RawTable.LoadCell error : {0}", new object[]
				{
					exception.ToString()
				});
			}
		}

		/// <summary>
		/// Expects a JSON object with a "fields" array of objects that each have a "name", and a
		/// "files" array of names. Each name is joined to fileDir and loaded as .txt. The first
		/// file that fails makes it return false, with earlier files' rows still in the table. Any
		/// exception is logged and returns false.
		/// </summary>
		public bool LoadJson(string uri, string fileDir)
		{
			bool result;
			try
			{
				string text = AssetBundleManager.ABLoadText(uri, ".json");
				LitJson.JsonData json = LitJson.JsonMapper.ToObject(text);
				LitJson.JsonData fieldsJson = json["fields"];
				int fieldCount = fieldsJson.Count;
				this.Fields.Fields = new Field[fieldCount];
				this.Fields.NameFields = new Dictionary<string, Field[]>(fieldCount);
				for (int i = 0; i < fieldCount; i++)
				{
					LitJson.JsonData fieldJson = fieldsJson[i];
					Field field = new Field();
					field.Index = i;
					field.Name = fieldJson["name"].ToString();
					this.Fields.Fields[i] = field;
					// NameFields maps a name to every field carrying it, in column order; a
					// repeated name grows the array by one copy. For example, columns 2 and 5 both
					// named hp give [field2, field5].
					Field[] nameFields = GCOptimize.X_TryGetValue<string, Field[]>(this.Fields.NameFields, field.Name);
					if (nameFields == null)
					{
						nameFields = new Field[]
						{
							field
						};
					}
					else
					{
						Field[] newFields = new Field[nameFields.Length + 1];
						Array.Copy(nameFields, newFields, nameFields.Length);
						newFields[nameFields.Length] = field;
						nameFields = newFields;
					}
					this.Fields.NameFields[field.Name] = nameFields;
				}
				LitJson.JsonData filesJson = json["files"];
				int fileCount = filesJson.Count;
				for (int j = 0; j < fileCount; j++)
				{
					string fileName = filesJson[j].ToString();
					string fileUri = fileDir + fileName;
					if (!this.LoadText(fileUri, ".txt"))
					{
						result = false;
						return result;
					}
				}
				result = true;
			}
			catch (Exception exception)
			{
				FWDebugUtil.LogError("failed load table : {0}\n{1}", new object[]
				{
					uri,
					exception.ToString()
				});
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Builds Fields from cfg.fields the same way LoadJson does, then decodes and parses each
		/// asset's UTF-8 bytes. With zero assets it still returns true.
		/// </summary>
		internal unsafe bool LoadConfig(string fileUri, MBLoadAssistor.RawConfig cfg, RawAsset[] files)
		{
			bool result;
			try
			{
				MBLoadAssistor.RawField[] fields = cfg.fields;
				int fieldCount = fields.Length;
				this.Fields.Fields = new Field[fieldCount];
				this.Fields.NameFields = new Dictionary<string, Field[]>(fieldCount);
				for (int i = 0; i < fieldCount; i++)
				{
					MBLoadAssistor.RawField rawField = fields[i];
					Field field = new Field();
					field.Index = i;
					field.Name = rawField.name;
					this.Fields.Fields[i] = field;
					Field[] nameFields = GCOptimize.X_TryGetValue<string, Field[]>(this.Fields.NameFields, field.Name);
					if (nameFields == null)
					{
						nameFields = new Field[]
						{
							field
						};
					}
					else
					{
						Field[] newFields = new Field[nameFields.Length + 1];
						Array.Copy(nameFields, newFields, nameFields.Length);
						newFields[nameFields.Length] = field;
						nameFields = newFields;
					}
					this.Fields.NameFields[field.Name] = nameFields;
				}
				int fileCount = files.Length;
				for (int j = 0; j < fileCount; j++)
				{
					RawAsset rawAsset = files[j];
					byte* bytep = rawAsset.bytep;
					int byteCount = rawAsset.byteCount;
					// (byteCount + 2) * 2 bytes gives byteCount + 2 chars. Decoding is capped at
					// byteCount + 1 chars, which covers the input because UTF-8 never decodes to
					// more UTF-16 chars than it has bytes. For 10 bytes: 24 bytes are allocated
					// and at most 11 chars written.
					char* pChars = (char*)this.mHeap.AllocateChunk((byteCount + 2) * 2);
					int end = UTF8.Decode(pChars, byteCount + 1, bytep, byteCount);
					this.LoadChars(pChars, end);
				}
			}
			catch (Exception exception)
			{
				FWDebugUtil.LogError("failed load table : {0}, {1}", new object[]
				{
					fileUri,
					exception.ToString()
				});
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Returns false when the asset is not valid. rawData is disposed in every case, while the
		/// decoded chars stay in mHeap.
		/// </summary>
		public unsafe bool LoadText(string uri, string e)
		{
			RawData rawData = AssetBundleManager.ABLoadRaw(uri, e);
			bool result;
			try
			{
				if (!rawData.valid)
				{
					result = false;
				}
				else
				{
					int byteCount = rawData.byteCount;
					// Room for byteCount + 1 chars; the decode is capped at byteCount chars.
					char* chars = (char*)this.mHeap.AllocateChunk((byteCount + 1) * 2);
					int charCount = 0;
					// The bytes come either from a managed array, pinned for the decode, or from a
					// native pointer.
					if (rawData.data != null)
					{
						fixed (byte* bytep = rawData.data)
						{
							charCount = UTF8.Decode(chars, byteCount, bytep, byteCount);
						}
					}
					else
					{
						byte* bytep = (byte*)((void*)rawData.raw);
						charCount = UTF8.Decode(chars, byteCount, bytep, byteCount);
					}
					this.LoadChars(chars, charCount);
					result = true;
				}
			}
			finally
			{
				rawData.Dispose();
			}
			return result;
		}

		/// <summary>
		/// Counts the tab-separated entries of the first line, up to the first \n or \r. Example:
		/// "id\tname\thp\r\n..." gives 3. An empty first line still gives 1, because Split returns
		/// one empty string.
		/// </summary>
		private unsafe int ParseTitle(char* pChars, int end)
		{
			int i = 0;
			while (i < end)
			{
				if (pChars[i] == '\n' || pChars[i] == '\r')
				{
					break;
				}
				i++;
			}
			string text = new string(pChars, 0, i);
			return text.Split(new char[]
			{
				'\t'
			}).Length;
		}

		/// <summary>
		/// Makes fieldc unnamed fields indexed 0 to fieldc - 1; NameFields is left as it is.
		/// </summary>
		private void CreateFields(int fieldc)
		{
			this.Fields.Fields = new Field[fieldc];
			for (int i = 0; i < fieldc; i++)
			{
				Field field = new Field();
				field.Index = i;
				field.Name = string.Empty;
				this.Fields.Fields[i] = field;
			}
		}

		/// <summary>
		/// Fields are derived from the title line only when none are set yet, so later files reuse
		/// the first column count. The scan mirrors Parser.Parse: the same in-place quote
		/// compaction, the same handling of \n, \r and \r\n, and a final AppendLine after the tail
		/// cell.
		/// </summary>
		private unsafe void LoadChars(char* pChars, int end)
		{
			int i = 0;
			int fieldc;
			if (this.Fields == null || this.Fields.Fields == null)
			{
				fieldc = this.ParseTitle(pChars, end);
				this.CreateFields(fieldc);
			}
			if (this.IgnoreTitle)
			{
				this.mTitleSize = 1;
			}
			// AppendLine(null) yields the first row to fill. Each later call takes the current row
			// and returns the next one, so line is reassigned after every line break.
			RawLine* line = this.AppendLine(null);
			int cellStart = i;
			bool stop = false;
			while (i < end)
			{
				char c = pChars[i];
				if (c == '"')
				{
					int writePos = ++i;
					cellStart = writePos;
					while (true)
					{
						// For an unterminated quote, cellStart moves back onto the opening quote,
						// so the cell keeps that quote.
						if (i == end)
						{
							i = writePos;
							cellStart--;
							stop = true;
							break;
						}
						if (pChars[i] == '"')
						{
							i++;
							if (pChars[i] != '"')
							{
								break;
							}
						}
						pChars[writePos++] = pChars[i];
						i++;
					}
					// Text after the closing quote joins the same cell. There is no end check
					// here; the scan stops only at a tab, a line break or '\0'.
					while (!stop)
					{
						char c2 = pChars[i];
						if (c2 == '\0')
						{
							i = writePos;
							stop = true;
						}
						else if (c2 == '\t')
						{
							this.AppendText(line, pChars, cellStart, writePos);
							cellStart = ++i;
							break;
						}
						else if (c2 == '\n')
						{
							this.AppendText(line, pChars, cellStart, writePos);
							line = this.AppendLine(line);
							cellStart = ++i;
							break;
						}
						else if (c2 == '\r')
						{
							if (i + 1 >= end)
							{
								i = writePos;
								stop = true;
							}
							else
							{
								this.AppendText(line, pChars, cellStart, writePos);
								line = this.AppendLine(line);
								if (pChars[i + 1] == '\n')
								{
									i += 2;
								}
								else
								{
									i++;
								}
								cellStart = i;
								break;
							}
						}
						else
						{
							pChars[writePos++] = c2;
							i++;
						}
					}
					if (stop)
					{
						break;
					}
					continue;
				}
				if (c != '\t' && c != '\n' && c != '\r')
				{
					for (i++; i < end; i++)
					{
						c = pChars[i];
						if (c == '\t' || c == '\n' || c == '\r')
						{
							break;
						}
					}
					if (i >= end)
					{
						break;
					}
				}
				if (c == '\t')
				{
					this.AppendText(line, pChars, cellStart, i);
					cellStart = ++i;
				}
				else if (c == '\n')
				{
					this.AppendText(line, pChars, cellStart, i);
					line = this.AppendLine(line);
					cellStart = ++i;
				}
				else
				{
					// A final \r ends the scan; the tail step emits the cell before it.
					if (i + 1 >= end)
					{
						break;
					}
					this.AppendText(line, pChars, cellStart, i);
					line = this.AppendLine(line);
					if (pChars[i + 1] == '\n')
					{
						i += 2;
					}
					else
					{
						i++;
					}
					cellStart = i;
				}
			}
			if (cellStart < i)
			{
				this.AppendText(line, pChars, cellStart, i);
			}
			// This runs even when the buffer ends in a newline, as in Parser.Parse; the returned
			// row is not used.
			this.AppendLine(line);
		}

		/// <summary>
		/// Disposes the heap that every decoded text buffer was allocated from.
		/// </summary>
		public void Dispose()
		{
			this.mHeap.Dispose();
		}
	}
}
