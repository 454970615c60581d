/// <summary>
/// What CsvFileReader gives for an empty line: NoColumns gives a row with no columns.
/// </summary>
public enum EmptyLineBehavior
{
	NoColumns
}
