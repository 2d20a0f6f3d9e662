/*
 * Loads a .3dxml archive into an AssemblyFile. Parse copies the archive into memory, reads the
 * manifest's references, instances and representations into one ThreeDXMLImplementation, and adds
 * images and materials. BuildShells must run before BuildAssembly, because BuildAssembly and
 * meshDatas keep only representations whose shell already has meshes. BuildAssembly then recurses
 * through the shared lists, matching elements by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.IO;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.CAD.TDXML.Parser;
using UnityEngine;
using Logging = ZALRAZO.Unity.SystemProcess.Logging;

namespace ZALRAZO.CAD.Implementation.Parser
{
	/// <summary>
	/// Reads a .3dxml archive: the product structure of the manifest's root document, the
	/// tessellated representations (one Shell each, built on its own thread), the images and the
	/// materials, and returns them as an AssemblyFile whose tree starts at the root Reference3D.
	/// </summary>
	public sealed class ThreeDXMLParser
	{
		private readonly bool weldVertices;
		private readonly int taskPerCPU;

		public ThreeDXMLParser(bool weldVertices, int taskPerCPU)
		{
			this.weldVertices = weldVertices;
			this.taskPerCPU = taskPerCPU;
		}

		public AssemblyFile Parse(Stream stream)
		{
			Logging.Text("Reading 3DXML archive");
			var archive = ThreeDXMLFile.Create(stream);
			// ThreeDXMLFile.Create copies every entry into memory, so the caller's stream is no
			// longer needed and is closed here.
			stream.Close();

			var document = ParseUtility.ReadManifest(archive);
			var header = ParseUtility.GetHeader(document);
			Logging.Text("Header", header.name);

			var implementation = new ThreeDXMLImplementation
			{
				ThreeDReferences = document.RootDescendants("Reference3D").Select(ParseReference3DUsecase.FromXDocument).ToList(),
				ThreeDInstances = document.RootDescendants("Instance3D").Select(ParseInstance3DUsecase.FromXDocument).ToList(),
				InstanceReps = document.RootDescendants("InstanceRep").Select(ParseInstanceRepUsecase.FromXDocument).ToList(),
				ReferenceReps = ParseReferenceRepUsecase.Parse3DRepresentation(document, archive),
			};

			var images = ParseUtility.ReadImages(archive);
			// A null read gives an empty list rather than a null one, and materials below do the
			// same.
			implementation.ImageReferences = images == null ? new List<CATRepresentationImage>() : ParseImageUsecase.ParseImages(images, archive);
			var materials = ParseUtility.ReadMaterials(archive);
			implementation.MaterialReferences = materials == null ? new List<CATMaterialReference>() : ParseMaterialUsecase.ParseMaterials(materials, archive);

			BuildShells(implementation.ReferenceReps);

			// The root is the first Reference3D that no Instance3D instantiates: with references 1
			// and 2 and one instance of 2, the root is 1.
			var root = implementation.ThreeDReferences.FirstOrDefault(r => implementation.ThreeDInstances.All(i => i.instanceOf != r.id));
			if (root == null)
			{
				throw new ArgumentException("The product structure has no root Reference3D.");
			}
			var mainAssembly = BuildAssembly(root, implementation);
			mainAssembly.isRoot = true;

			// meshDatas takes only the first mesh of each built shell.
			return new AssemblyFile
			{
				fileType = AssemblyFile.Type._3DXML,
				fileName = mainAssembly.name,
				images = implementation.ImageReferences,
				colors = ColorMaterial.colors,
				materials = implementation.MaterialReferences,
				meshDatas = implementation.ReferenceReps.Where(r => r.shell != null && r.shell.meshes != null).Select(r => r.shell.meshes[0]).ToArray(),
				mainAssembly = mainAssembly,
			};
		}

		/// <summary>
		/// Runs the shells' threads, at most taskPerCPU per core at a time.
		/// </summary>
		private void BuildShells(List<ReferenceRep> referenceReps)
		{
			var shells = referenceReps.Where(r => r.shell != null).ToList();
			// With 8 cores and taskPerCPU 2, slots is 16, so 40 shells run as 16, 16 and 8; a
			// taskPerCPU of 0 or less still gives one slot.
			var slots = Math.Max(1, Environment.ProcessorCount * taskPerCPU);
			var done = 0;
			foreach (var chunk in shells.Chunk(slots))
			{
				var running = chunk.ToList();
				foreach (var rep in running)
				{
					rep.shell.Start(rep.id, weldVertices);
				}
				// Polls every 10 ms until the whole batch has finished, so the slowest shell of a
				// batch delays the next batch.
				while (running.Any(r => r.shell.isAlive))
				{
					System.Threading.Thread.Sleep(10);
				}
				done += running.Count;
				Logging.Progress("Processing shells", string.Format("{0}/{1}", done, shells.Count), (float)done / shells.Count);
			}
			Logging.ProgressDone("Processing shells");
		}

		/// <summary>
		/// One node per Reference3D: its representations become one MeshObject, and each Instance3D
		/// it aggregates becomes a sub-assembly keyed by that instance (which holds the placement).
		/// </summary>
		private static Assembly BuildAssembly(Reference3D reference, ThreeDXMLImplementation implementation)
		{
			var assembly = new Assembly { name = reference.name, baseId = reference.id };

			// Each InstanceRep aggregated by this reference leads through instanceOf to its
			// ReferenceRep; missing ones and ones without built meshes drop out.
			var reps = implementation.InstanceReps.Where(r => r.aggregatedBy == reference.id)
				.Select(r => implementation.ReferenceReps.FirstOrDefault(rep => rep.id == r.instanceOf))
				.Where(rep => rep != null && rep.shell != null && rep.shell.meshes != null).ToList();
			if (reps.Count > 0)
			{
				// This marks the shared Reference3D itself, not only this Assembly node.
				reference.has3DModel = true;
				// One MeshObject at the origin holds all of the reference's representations, with
				// the material of each shell's first mesh in the same order as repIds.
				assembly.childObjects.Add(new MeshObject
				{
					name = reference.name,
					localPositon = Vector3.zero,
					localRotation = Quaternion.identity,
					repIds = reps.Select(rep => rep.id.ToString()).ToArray(),
					materialIDs = reps.Select(rep => rep.shell.meshes[0].materialId).ToArray(),
				});
			}

			foreach (var instance in implementation.ThreeDInstances.Where(i => i.aggregatedBy == reference.id))
			{
				var child = implementation.ThreeDReferences.FirstOrDefault(r => r.id == instance.instanceOf);
				if (child != null)
				{
					assembly.child3DInstances.Add(instance);
					// Each instance gets its own subtree, so a Reference3D placed twice is built
					// twice; an instance whose reference is missing is skipped.
					assembly.assemblies[instance] = BuildAssembly(child, implementation);
				}
			}
			return assembly;
		}
	}
}
