/*
 * Loads an outline data file, splits its items into eight contiguous parts, and smooths each
 * part's normals on its own worker thread. The main thread polls until no worker is alive. If no
 * worker reported an exception, it joins the parts back in their original order, saves them as
 * processed data beside the output path and deletes the input file. Workers share only the part
 * lists, each writing only its own, and the volatile failure flag.
 */
using ZALRAZO.Utils;
using ZALRAZO.Unity;
using Mono.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Thread = ZALRAZO.Utils.Thread;
using SystemProcess = ZALRAZO.Unity.SystemProcess;

namespace OutlineProcess
{
    class Program
    {
        /// <summary>
        /// Number of equal-sized parts; one extra thread takes the remainder, so eight threads run.
        /// </summary>
        const int taskPerCPU = 7;
        static Thread[] _threads;
        /// <summary>
        /// Set by any worker that throws; read by the main thread only after all workers have
        /// ended.
        /// </summary>
        static volatile bool _processFailed;
        static void Main(string[] args)
        {
            string filename = null;
            string output = null;

            OptionSet opts = new OptionSet()
            {
                { "outlineFilename=", "Outline filename to convert", (string v) => filename = v },
                { "outlineOutput=", "Outline output", (string v) => output = v },
            };

            opts.Parse(args);

            // Both options are required; if either is missing, Main does nothing.
            if (filename != null && output != null)
            {
                OutlineDataFile file = OutlineDataFile.LoadOutlineData(filename);
                _threads = new Thread[taskPerCPU+1];

                int count = file.data.Count;
                int jumpCount = count / taskPerCPU;
                // diff is the remainder. Example: 30 items give jumpCount 4 and diff 2, so parts 0
                // to 6 hold items 0 to 27 and the last part holds items 28 and 29. With fewer than
                // 7 items, jumpCount is 0 and the last part holds everything.
                int diff = count - (jumpCount * taskPerCPU);
                                
                List<List<OutlineData>> parts = new List<List<OutlineData>>(_threads.Length);
                // find list parts
                for (int i = 0; i < _threads.Length - 1; i++)
                {
                    List<OutlineData> jump = file.data.GetRange(i * jumpCount, jumpCount);
                    parts.Add(jump);
                }
                // add remaining
                List<OutlineData> remaining = file.data.GetRange((_threads.Length - 1) * jumpCount, diff);
                parts.Add(remaining);


                for (int i = 0; i < _threads.Length ; i++)
                {
                    Thread t = new Thread() { terminateWaitDelay = 5};

                    // Copy of i so each closure captures its own index; the for variable is shared
                    // by all iterations.
                    int partIndex = i;
                    ThreadStart ts = () =>
                      {
                          int guid = 0;
                          List<OutlineData> datas = parts[partIndex];
                          try
                          {
                              for (int k = 0; k < datas.Count; k++)
                              {
                                  guid = datas[k].guid;
                                  // The item is replaced inside the part list, so the results are
                                  // read back from parts after the workers end.
                                  datas[k] = new OutlineData(guid, OutlineData.SmoothNormals(datas[k].vertices, datas[k].normals));
                                  SystemProcess.Logging.Text(datas[k].guid.ToString(), string.Format("Process done with {0} normals", datas[k].smoothedNormals.Count));
                              }
                          }
                          catch (Exception e)
                          {
                              // An exception ends this part's loop; nothing is saved and the input
                              // is kept. guid holds the item that failed.
                              _processFailed = true;
                              SystemProcess.Logging.Error("Exception {0} while processing data =>{1}", e.Message, guid);
                          }

                      };

                    t.Create(ts, ThreadPriority.Normal);
                    t.Start();
                    _threads[i] = t;
                }


                bool allThreadDone;
                // Polls without sleeping until no thread reports itself alive.
                do
                {
                    allThreadDone = true;
                    for (int i = 0; i < _threads.Length; i++)
                    {
                        if (_threads[i].threadIsAlive)
                        {
                            allThreadDone = false;
                            break;
                        }
                    }
                } while (allThreadDone == false);

                // On failure the input file stays and no output is written.
                if (_processFailed)
                {
                    SystemProcess.Logging.Error("Processing failed, input kept =>{0}", filename);
                    return;
                }
                SystemProcess.Logging.Text("Final process", "...");
                List<OutlineData> dataa = new List<OutlineData>();
                for (int i = 0; i < parts.Count; i++)
                {
                    dataa.AddRange(parts[i]);
                }
                // The output path's parent directory is passed along with the path itself.
                DirectoryInfo info = new DirectoryInfo(output);
                OutlineDataFile.SaveAllOutlineData(info.Parent.FullName, output, dataa, OutlineDataFile.Type.processed);
                // The input is removed only after the save call returns.
                File.Delete(filename);
                SystemProcess.Logging.Text("Final process", "Done");
            }
        }
    }
}
