// Stand-in for the measurement server (filled by the server issues).
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
