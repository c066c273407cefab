/*
 * Merges cell files into a RawTable. Load first indexes the table's existing lines by the integer
 * id in their id field. For each file it then decodes the UTF-8 bytes into a native char buffer
 * and sizes the per-line text slots from the title. Parse then calls AppendText for each cell and
 * AppendLine at each line end. AppendLine maps the first non-empty line's columns to fields and
 * merges every later row into its line by id. Both native buffers are freed for each file, even
 * when parsing throws.
 */
using System;

namespace Waste.Excel
{
	public partial class RawTable
	{
		/// <summary>
		/// Reads cell files into a table: a title line naming table fields, then rows whose id (in the column
		/// named as the table's id field, else its first field) picks the line whose named cells they replace
		/// (empty cells leave them); a row with a new id is added as a line.
		/// </summary>
		public partial class Dict
		{
			int mCapacity;
			int mIdField;

			public unsafe void Load(RawTable table, RawAsset[] files)
			{
				this.mTable = table;
				table.mTitleSize = 0;
				this.mIdField = table.Fields.IdField != null ? table.Fields.IdField.Index : 0;
				for (RawLine* line = table.mHead; line != null; line = line->GetNext())
				{
					int id;
					if (ParseId(line->GetText(this.mIdField), out id))
					{
						this.AddItem(id, line);
					}
				}
				for (int f = 0; f < files.Length; f++)
				{
					int size = files[f].byteCount;
					// This allocates size + 2 chars at two bytes each. UTF-8 never yields more
					// UTF-16 chars than bytes, so the decoded text fits.
					char* chars = (char*)NativeMemory.Alloc((size + 2) * 2, NativeMemoryType.ChunkHeap);
					// Nulled first so that, if an earlier step throws, the finally block does not
					// free the previous file's slots a second time.
					this.mTexts = null;
					try
					{
						int end = UTF8.Decode(chars, size + 1, files[f].bytep, size);
						this.mTextCount = table.ParseTitle(chars, end);
						this.mTexts = (RawText*)NativeMemory.Alloc(this.mTextCount * sizeof(RawText), NativeMemoryType.ChunkHeap);
						this.mMapping = new int[this.mTextCount];
						this.mIdCol = -1;
						this.mTitleIndex = 0;
						this.mTextIndex = 0;
						for (int c = 0; c < this.mTextCount; c++)
						{
							this.mMapping[c] = -1;
						}
						this.Parse(chars, end);
					}
					finally
					{
						NativeMemory.Free(this.mTexts);
						NativeMemory.Free(chars);
					}
				}
			}

			static unsafe bool ParseId(RawText* text, out int id)
			{
				id = 0;
				return text != null && int.TryParse(new ReadOnlySpan<char>(text->mData, text->mSize), out id);
			}

			unsafe void AddItem(int id, RawLine* line)
			{
				if (this.mCount == this.mCapacity)
				{
					// Capacity grows 0, 16, 48, 112, and so on; the old block is not freed here.
					this.mCapacity = this.mCapacity * 2 + 16;
					IdRawLine* items = (IdRawLine*)this.mTable.mHeap.AllocateChunk(this.mCapacity * sizeof(IdRawLine));
					for (int i = 0; i < this.mCount; i++)
					{
						items[i] = this.mItems[i];
					}
					this.mItems = items;
				}
				this.mItems[this.mCount].id = id;
				this.mItems[this.mCount++].line = line;
			}

			protected override unsafe void AppendText(char* pChars, int nSize)
			{
				if (this.mTextIndex < this.mTextCount)
				{
					this.mTexts[this.mTextIndex].mData = pChars;
					this.mTexts[this.mTextIndex++].mSize = nSize;
				}
			}

			protected override unsafe void AppendLine()
			{
				// Empty lines are skipped and are never taken as the title.
				int n = this.mTextIndex;
				this.mTextIndex = 0;
				if (n == 0)
				{
					return;
				}
				RawTable table = this.mTable;
				if (this.mTitleIndex++ == 0)
				{
					for (int c = 0; c < n; c++)
					{
						this.mMapping[c] = Field.FindField(table.Fields.Fields, new string(this.mTexts[c].mData, 0, this.mTexts[c].mSize));
						if (this.mMapping[c] == this.mIdField)
						{
							this.mIdCol = c;
						}
					}
					return;
				}
				int id;
				// Rows without a parsable id add nothing, and neither does any row of a file whose
				// title lacks the id column.
				if (this.mIdCol < 0 || this.mIdCol >= n || !ParseId(this.mTexts + this.mIdCol, out id))
				{
					return;
				}
				RawLine* line = null;
				for (int i = 0; i < this.mCount && line == null; i++)
				{
					if (this.mItems[i].id == id)
					{
						line = this.mItems[i].line;
					}
				}
				bool added = line == null;
				if (added)
				{
					line = table.AppendLine(null);
				}
				for (int c = 0; c < n; c++)
				{
					int k = this.mMapping[c];
					if (k < 0 || this.mTexts[c].mSize == 0)
					{
						continue;
					}
					// Pads the line with empty texts up to field k: with 2 texts and k = 4, slots
					// 2 to 4 are added and mCount becomes 5.
					while (line->mCount <= k)
					{
						((RawText*)line->mTexts)[line->mCount++] = default(RawText);
					}
					*line->GetText(k) = *this.mTexts[c].Copy(table.mHeap);
				}
				if (added)
				{
					table.AppendLine(line);
					this.AddItem(id, line);
				}
			}
		}
	}
}
