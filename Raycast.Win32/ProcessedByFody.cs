/// <summary>
/// Holds two internal version strings as constants and has no behaviour.
/// </summary>
internal class ProcessedByFody
{
	internal const string FodyVersion = "3.3.5.0";
	internal const string Costura = "3.3.2.0";
}
