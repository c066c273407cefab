namespace Waste.Excel
{
	public partial class RawTable
	{
		/// <summary>
		/// Adds current to the table's lines and opens a new line with room for every field (null only opens
		/// one). An empty current, or the title line still to be skipped, is cleared and given back instead.
		/// </summary>
		private unsafe RawLine* AppendLine(RawLine* current)
		{
			if (current != null)
			{
				bool empty = true;
				for (int i = 0; i < current->mCount && empty; i++)
				{
					empty = current->GetText(i)->mSize == 0;
				}
				if (empty || this.mTitleSize > 0)
				{
					if (!empty)
					{
						this.mTitleSize--;
					}
					current->mCount = 0;
					return current;
				}
				if (this.mTail == null)
				{
					this.mHead = current;
				}
				else
				{
					this.mTail->mNext = current;
				}
				this.mTail = current;
				this.mCount++;
			}
			RawLine* line = (RawLine*)this.mHeap.AllocateChunk(sizeof(RawLine) + this.Fields.Count * sizeof(RawText));
			line->mTexts = line + 1;
			return line;
		}

		/// <summary>
		/// Sets the line's next cell to the chars from start to end; cells past the fields are dropped.
		/// </summary>
		private unsafe void AppendText(RawLine* line, char* pChars, int start, int end)
		{
			if (line->mCount >= this.Fields.Count)
			{
				return;
			}
			RawText* text = (RawText*)line->mTexts + line->mCount++;
			text->mData = pChars + start;
			text->mSize = end - start;
		}
	}
}
