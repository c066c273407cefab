/*
 * Splits a tab-separated text buffer into cells and rows, reporting each cell by pointer and
 * length through AppendText and each row end through AppendLine, which subclasses implement.
 * Quoted cells are unescaped in place, so Parse modifies the buffer it reads. MakeNewline is a
 * separate in-place pass that turns each two-char backslash-n sequence into a real newline.
 */
namespace Waste.Excel
{
	public abstract class Parser
	{
		protected abstract unsafe void AppendText(char* pChars, int nSize);

		protected abstract void AppendLine();

		/// <summary>
		/// Example: "a\tb\nc" gives AppendText("a"), AppendText("b"), AppendLine; the loop then
		/// breaks at end with "c" pending, which the tail step appends before the final AppendLine.
		/// Empty input yields just one AppendLine.
		/// </summary>
		protected unsafe void Parse(char* pChars, int end)
		{
			int pos = 0;
			int cellStart = pos;
			bool stop = false;
			while (pos < end)
			{
				char c = pChars[pos];
				if (c == '"')
				{
					// writePos is the write position while a quoted cell is compacted in place. A
					// doubled quote inside quotes yields one quote.
					int writePos = ++pos;
					cellStart = writePos;
					while (true)
					{
						// For an unterminated quote, cellStart steps back onto the opening quote,
						// so for "ab the tail step appends all three chars, quote included.
						if (pos == end)
						{
							pos = writePos;
							cellStart--;
							stop = true;
							break;
						}
						if (pChars[pos] == '"')
						{
							pos++;
							if (pChars[pos] != '"')
							{
								break;
							}
						}
						pChars[writePos++] = pChars[pos];
						pos++;
					}
					// Text after the closing quote is added to the same compacted cell until a
					// separator. This loop has no check against end and stops only at a tab, a
					// line break or '\0'. Example: "x""y"z followed by a tab gives the cell x"yz,
					// length 4.
					while (!stop)
					{
						char c2 = pChars[pos];
						if (c2 == '\0')
						{
							pos = writePos;
							stop = true;
						}
						else if (c2 == '\t')
						{
							this.AppendText(pChars + cellStart, writePos - cellStart);
							cellStart = ++pos;
							break;
						}
						else if (c2 == '\n')
						{
							this.AppendText(pChars + cellStart, writePos - cellStart);
							this.AppendLine();
							cellStart = ++pos;
							break;
						}
						else if (c2 == '\r')
						{
							if (pos + 1 >= end)
							{
								pos = writePos;
								stop = true;
							}
							else
							{
								this.AppendText(pChars + cellStart, writePos - cellStart);
								this.AppendLine();
								if (pChars[pos + 1] == '\n')
								{
									pos += 2;
								}
								else
								{
									pos++;
								}
								cellStart = pos;
								break;
							}
						}
						else
						{
							pChars[writePos++] = c2;
							pos++;
						}
					}
					if (stop)
					{
						break;
					}
					continue;
				}
				// An unquoted cell is scanned to the next separator; reaching end leaves the cell
				// for the tail step.
				if (c != '\t' && c != '\n' && c != '\r')
				{
					for (pos++; pos < end; pos++)
					{
						c = pChars[pos];
						if (c == '\t' || c == '\n' || c == '\r')
						{
							break;
						}
					}
					if (pos >= end)
					{
						break;
					}
				}
				if (c == '\t')
				{
					this.AppendText(pChars + cellStart, pos - cellStart);
					cellStart = ++pos;
				}
				else if (c == '\n')
				{
					this.AppendText(pChars + cellStart, pos - cellStart);
					this.AppendLine();
					cellStart = ++pos;
				}
				else
				{
					// A \r as the last char ends parsing; the tail step still emits the cell
					// before it, without the \r.
					if (pos + 1 >= end)
					{
						break;
					}
					this.AppendText(pChars + cellStart, pos - cellStart);
					this.AppendLine();
					// \r\n counts as one line break; a lone \r also ends a row.
					if (pChars[pos + 1] == '\n')
					{
						pos += 2;
					}
					else
					{
						pos++;
					}
					cellStart = pos;
				}
			}
			if (cellStart < pos)
			{
				this.AppendText(pChars + cellStart, pos - cellStart);
			}
			// This runs even after a final newline, so input such as "a\n" ends with an extra
			// empty row.
			this.AppendLine();
		}

		/// <summary>
		/// Compacts in place, replacing each backslash followed by n with one '\n', and returns the
		/// new length; with no such pair, c comes back unchanged. Example: a, \, n, b with c = 4
		/// becomes a, newline, b and returns 3. Once the first pair is found, the inner loop copies
		/// the rest behind a write pointer.
		/// </summary>
		public static unsafe int MakeNewline(char* p, int c)
		{
			for (int i = 0; i < c; i++)
			{
				char ch = p[i];
				if (ch == '\\' && i + 1 < c && p[i + 1] == 'n')
				{
					char* ptr = p + i;
					*(ptr++) = '\n';
					i += 2;
					while (i < c)
					{
						if (p[i] == '\\' && i + 1 < c && p[i + 1] == 'n')
						{
							*(ptr++) = '\n';
							i++;
						}
						else
						{
							*(ptr++) = p[i];
						}
						i++;
					}
					c = (int)(ptr - p);
					break;
				}
			}
			return c;
		}
	}
}
