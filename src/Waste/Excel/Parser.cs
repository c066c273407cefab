namespace Waste.Excel
{
	/// <summary>
	/// Splits tab-separated text into cells and lines, reporting them through AppendText and
	/// AppendLine. Quoted cells are unescaped in place, so the buffer is modified.
	/// </summary>
	public abstract class Parser
	{
		protected abstract unsafe void AppendText(char* pChars, int nSize);

		protected abstract void AppendLine();

		protected unsafe void Parse(char* pChars, int end)
		{
			int num = 0;
			int num2 = num;
			bool stop = false;
			while (num < end)
			{
				char c = pChars[num];
				if (c == '"')
				{
					// num3 is the write position while a quoted cell is compacted in place. A
					// doubled quote inside quotes yields one quote.
					int num3 = ++num;
					num2 = num3;
					while (true)
					{
						// Without a closing quote, parsing stops and the rest is emitted starting
						// at the opening quote.
						if (num == end)
						{
							num = num3;
							num2--;
							stop = true;
							break;
						}
						if (pChars[num] == '"')
						{
							num++;
							if (pChars[num] != '"')
							{
								break;
							}
						}
						pChars[num3++] = pChars[num];
						num++;
					}
					// Characters after the closing quote, up to the next separator, stay part of
					// the cell.
					while (!stop)
					{
						char c2 = pChars[num];
						if (c2 == '\0')
						{
							num = num3;
							stop = true;
						}
						else if (c2 == '\t')
						{
							this.AppendText(pChars + num2, num3 - num2);
							num2 = ++num;
							break;
						}
						else if (c2 == '\n')
						{
							this.AppendText(pChars + num2, num3 - num2);
							this.AppendLine();
							num2 = ++num;
							break;
						}
						else if (c2 == '\r')
						{
							if (num + 1 >= end)
							{
								num = num3;
								stop = true;
							}
							else
							{
								this.AppendText(pChars + num2, num3 - num2);
								this.AppendLine();
								if (pChars[num + 1] == '\n')
								{
									num += 2;
								}
								else
								{
									num++;
								}
								num2 = num;
								break;
							}
						}
						else
						{
							pChars[num3++] = c2;
							num++;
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
					for (num++; num < end; num++)
					{
						c = pChars[num];
						if (c == '\t' || c == '\n' || c == '\r')
						{
							break;
						}
					}
					if (num >= end)
					{
						break;
					}
				}
				if (c == '\t')
				{
					this.AppendText(pChars + num2, num - num2);
					num2 = ++num;
				}
				else if (c == '\n')
				{
					this.AppendText(pChars + num2, num - num2);
					this.AppendLine();
					num2 = ++num;
				}
				else
				{
					if (num + 1 >= end)
					{
						break;
					}
					this.AppendText(pChars + num2, num - num2);
					this.AppendLine();
					if (pChars[num + 1] == '\n')
					{
						num += 2;
					}
					else
					{
						num++;
					}
					num2 = num;
				}
			}
			if (num2 < num)
			{
				this.AppendText(pChars + num2, num - num2);
			}
			// Always closes a line, so input ending in a newline yields a trailing empty line.
			this.AppendLine();
		}

		/// <summary>
		/// Rewrites each backslash-n pair to a newline in place and returns the new length. For
		/// example, "a\\nb" of length 4 becomes length 3. With no pair, the length is unchanged.
		/// </summary>
		public static unsafe int MakeNewline(char* p, int c)
		{
			for (int i = 0; i < c; i++)
			{
				char c2 = p[i];
				if (c2 == '\\' && i + 1 < c && p[i + 1] == 'n')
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
