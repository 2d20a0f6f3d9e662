/*
 * Reads command-line options naming a CAD file, a license serial, a weld flag and a per-CPU task
 * count, and converts the file only when the serial yields the CAD application ID. Before the
 * conversion, MainCore registers LoadDotNetZip as the assembly-resolve handler. Import picks a
 * parser by file extension (.3dxml or .stl). It serializes the parsed assembly with a binary
 * formatter into a per-process temp folder, then moves the result next to the source file as
 * "<name>.assembly", replacing any file already there.
 */
using System;
using System.IO;
using System.Reflection;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.Serialization;
using ZALRAZO.CAD.Implementation.Loader;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Unity.SystemProcess;
using JetBrains.Annotations;
using Mono.Options;
using ZALRAZO.Utils;
using Path = System.IO.Path;

namespace ZALRAZO.CAD
{
	class Program
	{
		/// <summary>
		/// A serial is accepted only when its decrypted applicationID equals this value.
		/// </summary>
		private const uint CAD_APPLICATION_ID = 2;

		private const string ASSEMBLY_RELATIVE_PATH = @"..\..\Assets\Plugins\DotNetZip\DotNetZip.dll";
		/// <summary>
		/// Answers every assembly the runtime cannot resolve, whatever name args asks for, with
		/// DotNetZip loaded from a path relative to this executable's folder; returning null lets
		/// resolution fail as it normally would.
		/// </summary>
		private static Assembly LoadDotNetZip(object sender, ResolveEventArgs args)
		{
			Assembly assembly = null;
			var programDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var dotNetZipPath = Path.Combine(programDirectory, ASSEMBLY_RELATIVE_PATH);
			if(File.Exists(dotNetZipPath))
			{
				Logging.Message("Loading assembly from {0}", dotNetZipPath);
				assembly = Assembly.LoadFrom(dotNetZipPath);
			}
			else
			{
				Logging.Message("No assembly found at {0}", ASSEMBLY_RELATIVE_PATH);
			}
			return assembly;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void MainCore()
		{
			Logging.Message("Resolve DLL... ");
			var currentDomain = System.AppDomain.CurrentDomain;
			// The handler stays attached for the rest of the process, so it is in place before
			// Import runs.
			currentDomain.AssemblyResolve += new System.ResolveEventHandler(LoadDotNetZip);
		}
		
		private static void DisplayHint()
		{
			Logging.Text("Hint", "Look at the 'Developer.License.CAD' GameObject in your scene");
		}

		public static void Main (string[] args)
		{
			// Arrange cmd args 
			var cadFilename = default(string);
			var serial = default(string);
			var weldVertices = false;

			// Passed unchanged to the 3DXML parser; the STL parser does not use it.
			var taskPerCPU = 1;
			// Each option needs a value, for example --weld-vertices=true; bool.Parse and
			// int.Parse throw when the value is malformed.
			var optionSet = new OptionSet()
				.Add("cadFilename=", "CAD filename to convert", v => cadFilename = v)
				.Add("serial=", "License serial number", v => serial = v)
				.Add("weld-vertices=", "Weld vertices with same position and normal", v => weldVertices = bool.Parse(v))
				.Add("task-cpu=", "Available thread slots assigned to each CPU core", v => taskPerCPU = int.Parse(v)); 
			optionSet.Parse(args);

			// verif argument
			if(string.IsNullOrEmpty(cadFilename) || string.IsNullOrEmpty(serial))
			{
				Logging.Message("Missing input");
				optionSet.WriteOptionDescriptions(Console.Out);
				if(string.IsNullOrEmpty(serial))
				{
					Logging.Error("Missing serial");
					DisplayHint();
				}
			}
			else
			{
				var data = License.LicenseData.Decrypt(1, serial, 0, null);
				if(data.applicationID == CAD_APPLICATION_ID)
				{
					MainCore();
					// This only logs; Import checks the file again and returns early when it is
					// absent.
					if(!File.Exists(cadFilename))
						Logging.Message("The file {0} does not exist", cadFilename);
					
					Import.CreateAssemblyFromCAD(cadFilename, weldVertices, taskPerCPU);
				}
				else
				{
					var errorMessage = $"Invalid serial {serial}";
					Logging.Error(errorMessage);
					DisplayHint();
				}
			}
		}
	}

	
	/// <summary>
	/// Converts one CAD file into a serialized ".assembly" file, using a lazily created temp folder
	/// as the staging area.
	/// </summary>
	public static class Import
	{
		/// <summary>
		/// Generates a temporary path.
		/// </summary>
		private static string tempPath
		{
			// On first access this builds <system temp>/_CAD/<new GUID> and assigns it through the
			// setter, so the directory exists before any caller uses the path.
			get
			{
				if(string.IsNullOrEmpty(_tempPath))
				{
					tempPath = Utils.IO.PathEx.CombinePaths(Path.GetTempPath(), "_CAD", Guid.NewGuid().ToString());
				}
				return _tempPath;
			}
			// Setting null or empty clears the path without touching the disk, so the next get
			// creates a fresh GUID folder.
			set
			{
				_tempPath = value;
				if(!string.IsNullOrEmpty(_tempPath))
				{
					Directory.CreateDirectory(_tempPath);
				}
			}
		}
		/// <summary>
		/// Deletes the temp folder recursively and resets the path; returns false when no folder
		/// exists to delete.
		/// </summary>
		private static bool DeleteTempPath()
		{
			// delete temporary path
			if(Directory.Exists(tempPath))
			{
				Directory.Delete(tempPath, true);
				tempPath = null;
				return true;
			}
			else
			{
				return false;
			}
		}
		static string _tempPath = null;
		
		public static void CreateAssemblyFromCAD(string filename, bool weldVertices, int taskPerCPU)
		{
			if(string.IsNullOrEmpty(filename) || !File.Exists(filename))
			{
				Logging.Message("The file {0} does not exist", filename);
				return;
			}
			var fileLoader = new FileLoader(new FileStream(filename, FileMode.Open));
			// Lowercased so that ".STL" and ".3DXML" still match the comparisons below.
			var extension = Path.GetExtension(filename).ToLower();
			IO.AssemblyFile assembly = null;

			if(extension == ".3dxml")
			{
				var threeDXMLParser = new ZALRAZO.CAD.Implementation.Parser.ThreeDXMLParser(weldVertices, taskPerCPU);
				assembly = threeDXMLParser.Parse(fileLoader.fileStream);
				// A 3DXML result is named after its main assembly, while an STL result takes the
				// input file's name without its extension.
				assembly.fileName = assembly.mainAssembly.name;
			}

			if(extension == ".stl")
			{
				var stlParser = new ZALRAZO.CAD.Implementation.Parser.STLParser();
				assembly = stlParser.Parse(fileLoader.fileStream, filename);
				assembly.fileName = Path.GetFileNameWithoutExtension(filename);
			}
			// Any exception in this block, including the out-of-memory error rethrown below, is
			// logged here and not propagated.
			try
			{
				var explorerFilename = $"{Path.GetFileNameWithoutExtension(filename)}.assembly";
				// The file is written to the temp folder first and moved next to the input only
				// after serialization has finished.
				var finalFilename = Path.Combine(tempPath, explorerFilename);
				var explorerPath = Path.Combine(Path.GetDirectoryName(filename), explorerFilename);

				Logging.Text("Creating file", explorerFilename);
				// we create the file and store the cached description
				using(Stream stream = File.Create(finalFilename))
				{
					var binaryFormatter = LazyBinaryFormatter.Create();
					try
					{
						binaryFormatter.Serialize(stream, assembly);
					}
					catch (OutOfMemoryException exception)
					{
						Logging.Message(string.Format("Exception: {0}", exception.Message));
						// Rethrown after logging, so the outer catch skips the move.
						throw;
					}
					Logging.Text("Serializing", "Done");
				}

				// Move file to assembly folder
				if(File.Exists(explorerPath))
					File.Delete(explorerPath);

				File.Move(finalFilename, explorerPath);
			}
			catch (Exception exception)
			{
				Logging.Message(exception.Message);
			}
		}
	}
}
