/*
 * Builds an activity report Log in memory, saves it as JSON in a temporary folder and loads it
 * into a second Log. The test then checks that the score, maximum score, message, task
 * description, items, skill element and image all come back.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.Activity;

namespace ZALRAZO.Tests.Activity
{
	/// <summary>
	/// J5/J22: the report model of an activity (Log: tasks, items with their result and score,
	/// skills, images) written to its JSON layout and read back.
	/// </summary>
	public class ReportTests
	{
		[Fact]
		public void ALogSavedIsLoadedBackWhole()
		{
			string folder = World.TempFolder();
			var log = new Log(new User("Ana", "Bo"), "Recherche d'anomalies") { score = 2, maxScore = 3, message = "Bien" };
			Task task = log.AddTask("Valider les anomalies", "Marquer les anomalies");
			// Only the first item gets a ScoreRatio, and after the load its score is expected as
			// the text "1/2".
			task.AddItem("Fuite", Result.Success, new ScoreRatio(1, 2));
			task.AddItem("Câble", Result.Fail);
			task.AddSkill("Sécurité").AddElement("Repérer", "s1");
			// The image file is never written. Only the image's max size and result are checked
			// after the load.
			task.AddImage("Fuite", Path.Combine(folder, "fuite.png"), new Vector2Int(64, 32), Result.Intermediate);
			string first = Path.Combine(folder, "log.json");
			log.Save(first);

			// A fresh Log receives the loaded data, so nothing read back can come from the object
			// that was saved.
			var read = new Log(new User("Ana", "Bo"), "Recherche d'anomalies");
			read.Load(first);

			Assert.Equal(2, read.score);
			Assert.Equal(3, read.maxScore);
			Assert.Equal("Bien", read.message);
			// Assert.Single returns the one task and fails if the load produced none or several.
			Task back = Assert.Single(read.tasks);
			Assert.Equal("Marquer les anomalies", back.description);
			Assert.Equal(new[] { "Fuite", "Câble" }, back.items.Select(i => i.name).ToArray());
			Assert.Equal(new[] { Result.Success, Result.Fail }, back.items.Select(i => i.result).ToArray());
			Assert.Equal("1/2", back.items.First().score.Value);
			Assert.Equal("s1", back.skills.Single().elements.Single().id);
			ImageItem image = back.images.Single();
			Assert.Equal(new Vector2Int(64, 32), image.maxSize);
			Assert.Equal(Result.Intermediate, image.result);
		}
	}
}
