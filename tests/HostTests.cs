/*
 * Runs the example host as a separate mono process in a per-test temporary copy of its build
 * output, then checks its exit code, output streams and whether the proxy dll exists. The
 * constructor copies the inputs in and Start runs the host once. ChangeTemplate edits the template
 * and dates it against a proxy dll from an earlier Start. Dispose deletes the folder, so each test
 * begins without a proxy dll.
 */
using System ;
using System.Diagnostics ;
using System.IO ;
using Xunit ;

// Each test starts the example under mono in a fresh copy of its output folder, without a proxy dll.
public class HostTests : IDisposable
{
	private const String Substituted = " CH_DE_Kabel_einfach_V2020 258f04ec7c394ca09121025f5e7de4cb 13.0.613.0" ;
	private readonly String _folder = Directory.CreateTempSubdirectory ().FullName ;
	private String ProxyDll => Path.Combine (_folder, "258f04ec7c394ca09121025f5e7de4cb_Proxy.dll") ;
	private String Template => Path.Combine (_folder, "ProxyDllTemplate.tpl") ;

	public HostTests ()
	{
		DirectoryInfo bin = new DirectoryInfo (AppContext.BaseDirectory).Parent ;
		// From a base directory such as tests/bin/Debug/net8.0, bin is Debug, three more parents
		// reach the folder above tests, and the host comes from example/bin/Debug/net48.
		String host = Path.Combine (bin.Parent.Parent.Parent.FullName, "example", "bin", bin.Name, "net48") ;
		foreach ( String file in new [] {"Host.exe", "CH_DE_Kabel_einfach_V2020.dll", "ProxyDllTemplate.tpl"} )
			File.Copy (Path.Combine (host, file), Path.Combine (_folder, file)) ;
	}

	public void Dispose () => Directory.Delete (_folder, true) ;

	private (int Code, String Output, String Error) Start ()
	{
		ProcessStartInfo info = new ProcessStartInfo ("mono") { RedirectStandardOutput = true, RedirectStandardError = true } ;
		info.ArgumentList.Add (Path.Combine (_folder, "Host.exe")) ;
		using Process process = Process.Start (info) ;
		// Standard error drains asynchronously while standard output is read, so a full error pipe
		// cannot stall the child.
		var error = process.StandardError.ReadToEndAsync () ;
		String output = process.StandardOutput.ReadToEnd () ;
		process.WaitForExit () ;
		return (process.ExitCode, output, error.Result) ;
	}

	private void ChangeTemplate (String from, String to, int minutesAfterDll)
	{
		File.WriteAllText (Template, File.ReadAllText (Template).Replace (from, to)) ;
		// The time is relative to the proxy dll: a positive offset makes the template newer, a
		// negative one older.
		File.SetLastWriteTime (Template, File.GetLastWriteTime (ProxyDll).AddMinutes (minutesAfterDll)) ;
	}

	private static void AssertAllCalls (String output)
	{
		foreach ( String call in new [] {"Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters"} )
			Assert.Contains (call + Substituted, output) ;
	}

	[Fact]
	public void FirstStartCompilesProxyAndForwardsEveryCall ()
	{
		var result = Start () ;
		Assert.Equal (0, result.Code) ;
		Assert.True (File.Exists (ProxyDll)) ;
		AssertAllCalls (result.Output) ;
	}

	[Fact]
	public void TemplateNewerThanDllRebuildsOlderIsReused ()
	{
		Start () ;
		ChangeTemplate ("\"Draw\"", "\"Drawn\"", 1) ;
		Assert.Contains ("Drawn" + Substituted, Start ().Output) ;
		ChangeTemplate ("\"Drawn\"", "\"Drew\"", -1) ;
		// With the template a minute older than the dll, the earlier build is reused, so output
		// still shows Drawn, not Drew.
		Assert.Contains ("Drawn" + Substituted, Start ().Output) ;
	}

	[Fact]
	public void ProxyDllWithoutTemplateIsLoaded ()
	{
		Start () ;
		File.Delete (Template) ;
		AssertAllCalls (Start ().Output) ;
	}

	[Fact]
	public void TemplateThatDoesNotCompileFailsAndLeavesNoDll ()
	{
		File.WriteAllText (Template, "not C#") ;
		var result = Start () ;
		Assert.NotEqual (0, result.Code) ;
		Assert.Contains ("Failed to compile assembly from source!", result.Error) ;
		Assert.Matches ("error CS[0-9]{4}", result.Error) ;
		Assert.False (File.Exists (ProxyDll)) ;
	}

	[Fact]
	public void ProxyWithoutTheClassFailsWithTheLoadError ()
	{
		File.WriteAllText (Template, File.ReadAllText (Template).Replace ("%SubassemblyClassName_Proxy%", "Other")) ;
		Assert.Contains ("TypeLoadException", Start ().Error) ;
	}
}
