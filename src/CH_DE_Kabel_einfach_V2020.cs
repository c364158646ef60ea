/*
 * Builds a proxy assembly the first time this type is used. It fills three placeholders in a text
 * template found beside the host executable and compiles the result with the C# CodeDom compiler
 * into a DLL beside this assembly. It then loads that DLL and binds four methods by reflection.
 * The static constructor decides whether to rebuild, compiles if needed, and only then calls
 * InitializeMethods, so the cached MethodInfo fields and the shared proxy object are set before
 * any instance method runs. Instances hold no state of their own and all share one proxy object.
 */
using System ;
using System.Reflection ;

namespace Subassembly
{
	internal class CH_DE_Kabel_einfach_V2020
	{
		/// <summary>
		/// Single target object for all four forwarding calls, set once by InitializeMethods.
		/// </summary>
		private static Object _subassemblyProxy = null ;
		private static MethodInfo _DrawMethod = null ;
		private static MethodInfo _GetLogicalNamesMethod = null ;
		private static MethodInfo _GetInputParametersMethod = null ;
		private static MethodInfo _GetOutputParametersMethod = null ;

		static CH_DE_Kabel_einfach_V2020 ()
		{
			// Create new dll based on template and XAML.
			string executingAssemblyFolder = System.IO.Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location) ;
			// The proxy DLL is placed next to this assembly, while the template is looked up next
			// to the host executable, so the two folders may differ.
			string proxyDllFile = System.IO.Path.Combine (executingAssemblyFolder, "258f04ec7c394ca09121025f5e7de4cb_Proxy.dll") ;
			string executableFolder = System.IO.Path.GetDirectoryName (System.Windows.Forms.Application.ExecutablePath) ;
			string templateFile = System.IO.Path.Combine (executableFolder, "ProxyDllTemplate.tpl") ;
			bool needRebuildTemplate = false ;
			
			// A rebuild happens when the proxy is absent, or when the template exists and was
			// written after the proxy; e.g. a proxy written at 10:00 and a template at 10:05
			// trigger a rebuild, while equal times do not.
			if ( System.IO.File.Exists (proxyDllFile) == false )
				needRebuildTemplate = true ;
			else
			{
				if ( System.IO.File.Exists (templateFile) == true )
				{
					// Check if rebuild Template Dll is needed
					DateTime proxyDllLastWriteTime = System.IO.File.GetLastWriteTime (proxyDllFile) ;
					DateTime templateFileLastWriteTime = System.IO.File.GetLastWriteTime (templateFile) ;
					if ( proxyDllLastWriteTime < templateFileLastWriteTime )
						needRebuildTemplate = true ;				
				}
			}
			
			if ( needRebuildTemplate == true )
			{
				// This is reached when the proxy is missing even if the template is missing too;
				// then ReadAllText throws and the type fails to initialize.
				string commonCodeTemplate = System.IO.File.ReadAllText (templateFile) ;
				String sourceCodes = commonCodeTemplate.Replace ("%SubassemblyClassName_Proxy%", "CH_DE_Kabel_einfach_V2020").Replace ("%XamlFileName_Proxy%", "258f04ec7c394ca09121025f5e7de4cb").Replace ("%Version_Proxy%", "13.0.613.0") ;			
				
				String windowsFormsDLL = "System.Windows.Forms.dll" ;
				String microsoftCSharpDLL = "Microsoft.CSharp.dll" ;
				String sysDLL = "System.dll" ;
				string[] assembliesReferenced = {windowsFormsDLL, microsoftCSharpDLL, sysDLL} ; 		
			  
  				// The old proxy is removed before compiling, so the compiler writes a fresh file
  				// at the same path.
  				if ( System.IO.File.Exists (proxyDllFile) == true )
					System.IO.File.Delete (proxyDllFile) ;
				
				CompileCodes (sourceCodes, assembliesReferenced, proxyDllFile) ;
			}
			
			InitializeMethods (proxyDllFile) ;
		}
		
		private static void InitializeMethods (string dllFile)
		{
			// Any load, lookup or construction failure is thrown on, so it aborts the static
			// constructor with its own cause.
			try
			{
  	            // load assembly and look for type		
	            Assembly assembly = Assembly.LoadFrom(dllFile);
  	            // The true argument makes GetType throw when the type is absent instead of
  	            // returning null.
  	            Type classType = assembly.GetType ("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabel_einfach_V2020", true) ;
				
          	    // GetMethod returns null when no public method has this name, so a missing method
          	    // only shows up when the matching forwarder is called.
          	    _DrawMethod = classType.GetMethod("Draw");
          	    _GetLogicalNamesMethod = classType.GetMethod("GetLogicalNames");
          	    _GetInputParametersMethod = classType.GetMethod("GetInputParameters");
          	    _GetOutputParametersMethod = classType.GetMethod("GetOutputParameters");          	               	
         
         	    _subassemblyProxy = Activator.CreateInstance (classType) ;
			}
			catch ( Exception )
			{
				throw ;
			}
		}
		
		private static void CompileCodes (String sourceCodes, String [] assembliesReferenced, String outputDLLPath) 
		{
			// Create Parameters used for compiling process.
			System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters (assembliesReferenced, outputDLLPath, true) ;
			compilerParameters.GenerateExecutable = false ;		
			
			Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider () ;
			try
			{				
    		    // Invoke compilation of the source code. This is the main function used here.  
    		    System.CodeDom.Compiler.CompilerResults compilerResult = provider.CompileAssemblyFromSource (compilerParameters, sourceCodes);

    		    // The compiler errors are joined, one per line, into the exception message, so the
    		    // caller sees why the template did not compile.
    		    if (compilerResult.Errors.HasErrors)
    			    throw new ApplicationException ("Failed to compile assembly from source!" + String.Join (Environment.NewLine, System.Linq.Enumerable.Cast<Object> (compilerResult.Errors))) ;
			}
			finally
			{
    		    // The provider is disposed whether compilation succeeded or threw.
    		    if ( provider != null )
    		    	provider.Dispose () ;
			}			
		}
		
	  	public void Draw () 
	  	{
   			// Invokes on the shared proxy with no arguments and discards the return value;
   			// exceptions from the target arrive wrapped in TargetInvocationException.
   			_DrawMethod.Invoke (_subassemblyProxy, null) ; 
	  	}
	  	
	  	public void GetLogicalNames () 
	  	{
   			_GetLogicalNamesMethod.Invoke (_subassemblyProxy, null) ; 
	  	}
	  	
	  	public void GetOutputParameters () 
	  	{
   			_GetOutputParametersMethod.Invoke (_subassemblyProxy, null) ; 
	  	}
	  	
	  	public void GetInputParameters () 
	  	{
   			_GetInputParametersMethod.Invoke (_subassemblyProxy, null) ; 
	  	}
	  	
	}
}
