using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads comma-separated rows from a file or stream. A field in double quotes may hold commas,
/// line breaks and doubled quotes ("" for one quote).
/// </summary>
public class CsvFileReader : IDisposable
{
	private TextReader reader;
	private EmptyLineBehavior emptyLineBehavior;

	public CsvFileReader(string path, EmptyLineBehavior emptyLineBehavior)
	{
		this.reader = new StreamReader(path, Encoding.UTF8);
		this.emptyLineBehavior = emptyLineBehavior;
	}

	public CsvFileReader(Stream stream, EmptyLineBehavior emptyLineBehavior)
	{
		this.reader = new StreamReader(stream, Encoding.UTF8);
		this.emptyLineBehavior = emptyLineBehavior;
	}

	/// <summary>
	/// Fills columns with the next row; false at the end of the input.
	/// </summary>
	public bool ReadRow(List<string> columns)
	{
		columns.Clear();
		string line = reader.ReadLine();
		if (line == null)
			return false;

		if (line.Length == 0 && emptyLineBehavior == EmptyLineBehavior.NoColumns)
			return true;

		StringBuilder field = new StringBuilder();
		int pos = 0;
		while (true)
		{
			field.Length = 0;
			if (pos < line.Length && line[pos] == '"')
			{
				// Quoted field: runs to the closing quote, across lines if needed.
				pos++;
				while (true)
				{
					if (pos >= line.Length)
					{
						string next = reader.ReadLine();
						if (next == null)
							break;
						field.Append('\n');
						line = next;
						pos = 0;
						continue;
					}
					if (line[pos] == '"')
					{
						if (pos + 1 < line.Length && line[pos + 1] == '"')
						{
							field.Append('"');
							pos += 2;
							continue;
						}
						pos++;
						break;
					}
					field.Append(line[pos]);
					pos++;
				}
				// Anything between the closing quote and the next comma is kept as written.
				while (pos < line.Length && line[pos] != ',')
				{
					field.Append(line[pos]);
					pos++;
				}
			}
			else
			{
				int end = line.IndexOf(',', pos);
				if (end < 0)
					end = line.Length;
				field.Append(line, pos, end - pos);
				pos = end;
			}
			columns.Add(field.ToString());
			if (pos >= line.Length)
				break;
			pos++; // the comma
		}
		return true;
	}

	public void Dispose()
	{
		if (reader != null)
		{
			reader.Dispose();
			reader = null;
		}
	}
}
