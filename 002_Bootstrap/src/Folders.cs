/// <summary>
/// Pairs a source and a target string, fixed at construction.
/// </summary>
internal class Folders
{
	public Folders( string source, string target )
	{
		Source = source;
		Target = target;
	}
	
	public string Source { get; private set;}
	public string Target { get; private set;}
}
