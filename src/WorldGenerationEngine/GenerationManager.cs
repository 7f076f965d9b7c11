/*
 * Builds a random world in two stages and writes it to disk. Generate, a coroutine, prepares the
 * rules and the terrain and biome generators, and startThread then runs GenerateWorld on a worker
 * thread. That thread fills per-cell height and biome arrays, builds the socket grid, lays out
 * towns with their highways, branches country roads off those highways and places wilderness POIs
 * beside the roads, collecting paths and lots as it goes. When the thread ends, onFinish either
 * queues ExportGeneratedWorldData on the main thread or sets a flag that Update picks up. The
 * export coroutine blends lot heights into the terrain, paints roads, biomes, radiation and water
 * into textures, and writes image, XML and info files. State is shared through the static Instance
 * and GenerationRules.Instance, so each Generate call replaces whatever the previous run left
 * there.
 */
using LibNoise;
using LibNoise.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WorldGenerationEngine.Input;
using WorldGenerationEngine.Prefabs;
using WorldGenerationEngine.Terrain;
using WorldGenerationEngine.Utils;
using UniLinq;
using UnityEngine;
using static WorldGenerationEngine.GenerationRules;

namespace WorldGenerationEngine
{
    public class GenerationManager
    {

        /// <summary>
        /// IsGenerating stays true while data is generated and also while the export runs, because
        /// both export paths leave isFinished false before the export starts; only Cleanup, which
        /// resets IsStarted, ends it.
        /// </summary>
        public static bool IsGenerating => IsStarted && !IsFinished;
        public static bool IsFinished => IsStarted && isFinished;
        public static bool IsStarted { get; private set; }
        public static bool POIsReady { get; private set; }

        /// <summary>
        /// Set by the constructor, so the newest manager replaces any earlier one. Abort and the
        /// end of a non-preview export set it back to null. The worker thread, its exit callback
        /// and the static methods all reach the manager through this field.
        /// </summary>
        public static GenerationManager Instance;
        /// <summary>
        /// Raised when a finished export is not followed by a preview, or when Generate finds an
        /// existing world with a main.ttw file and skips generation. Generate lowers it at the
        /// start of each run.
        /// </summary>
        public static bool IsMapReadyToLoad = false;

        private MicroStopwatch generationStopwatch;
        private FastNoise populationDensityMap;

        public static object SocketInfoLock;
        /// <summary>
        /// InitializeSocketData spins until SocketsLeftToProcess reaches zero and while
        /// RunningSocketThreads exceeds its thread allowance. Apart from setting the remaining
        /// count, neither counter is changed in this class.
        /// </summary>
        public static int SocketsLeftToProcess;
        public static int RunningSocketThreads;
        /// <summary>
        /// Besides its name, the value 50 also serves as the socket margin kept clear of the grid
        /// edges when country roads branch and wilderness POIs are placed. GenerateInterstates uses
        /// it as the half-width of the band it searches around the grid centre.
        /// </summary>
        public const int MaxRunningSocketThreads = 50;

        /// <summary>
        /// These biome ids are compared against socket biome bytes. They stay zero until
        /// GenerateWorld assigns them.
        /// </summary>
        public static byte DESERT;
        public static byte PINE_FOREST;
        public static byte BURNT_FOREST;
        public static byte SNOW;
        public static byte WASTELAND;

        private const int radiationBorderInSockets = 20;

        public List<Lot> wildernessPOIs = new List<Lot>();
        public List<Path> paths = new List<Path>();
        /// <summary>
        /// Filled by GenerateTowns from each town builder's RunHighway result. GenerateCountryRoads
        /// branches off these paths, so towns must be generated first, or no country roads appear.
        /// </summary>
        public List<Path> highways;
        /// <summary>
        /// Created by GenerateCountryRoads and read by GenerateWildernessPOIs after a seeded
        /// shuffle. It stays null if country roads were never generated.
        /// </summary>
        private List<Path> countryRoads;
        public List<Lot> lots = new List<Lot>();
        public List<SocketTownBuilder> TownBuilders = new List<SocketTownBuilder>();
        private bool gameXMLsNeedCleanup;

        private SocketTownBuilder townBuilder;

        /// <summary>
        /// Handle of the worker that runs GenerateWorld. Abort waits on it before clearing state.
        /// </summary>
        private static ThreadManager.ThreadInfo worldGenerationThread;

        /// <summary>
        /// Started in Generate after the stamps load and stopped at the end of
        /// ExportGeneratedWorldData. The reported total therefore covers ruleset setup, the worker
        /// thread and the export.
        /// </summary>
        private static MicroStopwatch totalTime;
        /// <summary>
        /// Set only in onFinish when automatic export is off. Update consumes it to start the
        /// export.
        /// </summary>
        private static bool isFinished = false;

        public GenerationManager()
        {
            Instance = this;
        }

        /// <summary>
        /// Reports progress on screen and, on request, in the log. A dedicated server has no
        /// progress window, so only the log path applies there. Elsewhere, the first call opens the
        /// window and later calls replace its text.
        /// </summary>
        public void SetMessage(string _message, bool _logToConsole = false)
        {
            if (!GameManager.IsDedicatedServer)
            {
                if (!XUiC_ProgressWindow.IsWindowOpen())
                {
                    XUiC_ProgressWindow.Open(LocalPlayerUI.primaryUI, _message, null, true);
                }
                else
                {
                    XUiC_ProgressWindow.SetText(LocalPlayerUI.primaryUI, _message, true);
                }
            }
            if (_logToConsole)
            {
                // Newlines become colons so that a two-line window message logs as one line. For
                // example, "Generating Detail Height Data", a newline and "42%" logs as
                // "WorldGenerator:Generating Detail Height Data: 42%".
                Log.Out("WorldGenerator:" + _message.Replace("\n", ": "));
            }
        }

        /// <summary>
        /// Coroutine that drops the loaded world XML data and reloads it for the rwgmixer set,
        /// yielding a frame after each step.
        /// </summary>
        public static IEnumerator LoadXMLData()
        {
            WorldStaticData.Cleanup();
            yield return null;
            WorldStaticData.Reset("rwgmixer");
            yield return null;
        }

        /// <summary>
        /// Worker-thread body started by startThread. It runs the enabled stages in a fixed order.
        /// Socket data comes first, because towns read HeightData and the socket grid. Towns come
        /// next, because they produce the highways. Then come country roads, which branch off
        /// highways, and wilderness POIs, which sit beside country roads. Finally every lot's
        /// prefab gets an id and joins the decorator's dynamic prefab list. A stage whose flag is
        /// off is skipped, and later stages then see empty lists.
        /// </summary>
        public void GenerateWorld(ThreadManager.ThreadInfo _threadInfo)
        {
            generationStopwatch = new MicroStopwatch(true);
            // The population density noise is seeded with the absolute world seed at frequency
            // 0.04 and sampled per socket index in InitializeSocketData, so equal seeds give equal
            // density.
            populationDensityMap = new FastNoise(Mathf.Abs(GenerationRules.Instance.Seed));
            populationDensityMap.Frequency = 0.04f;
            lots = new List<Lot>();

            // Assigned before any stage runs, because GenerateCountryRoads compares socket biomes
            // against WASTELAND.
            DESERT = 5;
            PINE_FOREST = 3;
            BURNT_FOREST = 9;
            SNOW = 1;
            WASTELAND = 8;


            // Each run starts with fresh lists; the town, road and POI stages only append to them.
            paths = new List<Path>();
            highways = new List<Path>();

            SetMessage($"Generating {GenerationRules.Instance.WorldName}", true);
            try
            {
                if (GenerationRules.Instance.GenerateSockets)
                {
                    SetMessage($"Generating Socket Data", true);
                    InitializeSocketData();
                }
                if (GenerationRules.Instance.GenerateHubs)
                {
                    SetMessage("Generating Towns", true);
                    GenerateTowns();
                }
                if (GenerationRules.Instance.GenerateWilderness)
                {
                    SetMessage("Generating Country Roads", true);
                    GenerateCountryRoads();
                    SetMessage("Generating Wilderness POIs", true);
                    GenerateWildernessPOIs();
                }

                // Each lot's prefab instance receives the decorator's next id in list order. Town
                // lots, which GenerateTowns appends first, therefore get lower ids than wilderness
                // POIs.
                SetMessage($"Generating Prefab xml information for {lots.Count} lots.", true);
                for (int i = 0; i < lots.Count; i++)
                {
                    SetMessage($"Generating Prefab xml information for lot {lots[i].PrefabInstance.name}", false);
                    lots[i].PrefabInstance.id = GenerationRules.Instance.PrefabDecorator.GetNextId();
                    GenerationRules.Instance.PrefabDecorator.GetDynamicPrefabs().Add(lots[i].PrefabInstance);
                }
                // Set only after every lot is registered; the exception path never reaches it.
                POIsReady = true;
                SetMessage($"Data generation took {generationStopwatch.Elapsed.Minutes.ToString()} minutes, {generationStopwatch.Elapsed.Seconds.ToString()} seconds", true);
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred, aborting generation!");
                Log.Error(ex.Message);
                Log.Error(ex.StackTrace);
                // Abort clears state; on the generation thread itself WaitForEnd returns at once.
                // The rethrow then passes the error to the thread's exit callback.
                Abort();
                throw;
            }
        }
        /// <summary>
        /// Resets the started and finished flags, which makes IsGenerating and IsFinished false,
        /// and drops the path and lot lists. GetPaths and GetLots return null afterwards.
        /// </summary>
        public void Cleanup()
        {
            IsStarted = false;
            isFinished = false;
            paths = null;
            lots = null;
        }

        /// <summary>
        /// Builds all per-cell and per-socket data in five passes, in this order: heights, biomes,
        /// socket objects, per-socket water, slope and flow, and finally border radiation. The
        /// first two passes fan out one thread task per socket and spin until every task's exit
        /// callback has counted in. Later passes read HeightData and neighbouring sockets, so the
        /// earlier passes must be complete first.
        /// </summary>
        private void InitializeSocketData()
        {

            MicroStopwatch initializeSockets = new MicroStopwatch(true);
            // HeightData and BiomeData hold one value per world cell. RadiationData holds one
            // value per 16×16 block, so an 8192 world gets a 512×512 array.
            GenerationRules.Instance.HeightData = new float[GenerationRules.Instance.WorldSize, GenerationRules.Instance.WorldSize];
            GenerationRules.Instance.BiomeData = new byte[GenerationRules.Instance.WorldSize, GenerationRules.Instance.WorldSize];
            GenerationRules.Instance.RadiationData = new byte[Mathf.FloorToInt(GenerationRules.Instance.WorldSize / 16), Mathf.FloorToInt(GenerationRules.Instance.WorldSize / 16)];

            SocketsLeftToProcess = GenerationRules.Instance.TotalSocketCount;
            SocketInfoLock = SocketsLeftToProcess;
            // The queueing loop pauses once more tasks than this are running. The limit is the
            // processor count minus two, but never below two: 8 cores give 6, and 2 cores give 2.
            int allowedThreads = Mathf.Max(Environment.ProcessorCount - 2, 2);


            int runningDetailThreads = 0;
            // On a dedicated server, the socket loop waits on running socket threads only when the
            // processed socket count is a multiple of this value, 2^24.
            int logPoint = 16777216;

            Instance.SetMessage("Generating Detail Data", true);
            int detailCount = 0;
            // There is one task per socket, and each task covers the socket's 8×8 world cells. A
            // 1024×1024 socket grid therefore gives 1048576 tasks.
            int maxDetailCount = GenerationRules.Instance.Sockets.GetLength(0) *
                GenerationRules.Instance.Sockets.GetLength(1);
            int lastFullPerc = 0;
            try
            {
                for (int i = 0; i < GenerationRules.Instance.Sockets.GetLength(0); i++)
                {
                    for (int j = 0; j < GenerationRules.Instance.Sockets.GetLength(1); j++)
                    {
                        // Each task reads its socket index from the task parameter. The counters
                        // captured by the closures are shared by all tasks.
                        ThreadManager.AddSingleTask(delegate (ThreadManager.TaskInfo _taskInfo)
                        {
                            int m = ((Vector2i)_taskInfo.parameter).x;
                            int n = ((Vector2i)_taskInfo.parameter).y;

                            // A task counts as running only once its body starts, and the exit
                            // callback uncounts it. The throttle below therefore sees tasks that
                            // have started but not yet finished.
                            Interlocked.Increment(ref runningDetailThreads);
                            for (int x = 0; x < 8; x++)
                            {
                                for (int z = 0; z < 8; z++)
                                {
                                    // Socket (m, n) owns world cells m*8 to m*8+7 by n*8 to n*8+7,
                                    // so socket (3, 5) fills x 24–31 and y 40–47.
                                    int wx = m * 8 + x;
                                    int wy = n * 8 + z;

                                    // Cells beyond WorldSize are skipped, which covers a last
                                    // socket row or column that extends past the world edge.
                                    if (wx < GenerationRules.Instance.WorldSize && wy < GenerationRules.Instance.WorldSize)
                                    {
                                        GenerationRules.Instance.HeightData[wx, wy] = GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.GetValue(wx, wy);
                                    }
                                }
                            }
                        }, new Vector2i(i, j), new ThreadManager.ExitCallbackTask(delegate (ThreadManager.TaskInfo _taskInfo, Exception _exception)
                        {
                            // detailCount counts finished tasks. The wait after the loop ends only
                            // when it reaches maxDetailCount.
                            Interlocked.Increment(ref detailCount);
                            Interlocked.Decrement(ref runningDetailThreads);
                            // Percent done, floored: 131072 of 262144 tasks gives 50. It is logged
                            // only on a dedicated server with DediVerbose set, and only when the
                            // value differs from the last one recorded.
                            int perc = Mathf.FloorToInt((detailCount / (float)maxDetailCount) * 100);
                            Instance.SetMessage(string.Format("Generating Detail Height Data\n{0}%", perc.ToString()), GenerationRules.Instance.DediVerbose && GameManager.IsDedicatedServer && lastFullPerc != perc);
                            lastFullPerc = perc;
                        }), true, true);
                        // Spins here while more tasks are running than allowedThreads, so queueing
                        // never runs far ahead of the workers.
                        do { } while (runningDetailThreads > allowedThreads);
                    }
                }
            }
            catch (Exception _e)
            {
                Log.Error(_e.Message);
                Log.Error(_e.StackTrace);
                // Forcing the count to the total lets the wait below end after a failure while
                // queueing, instead of waiting for tasks that were never queued.
                detailCount = maxDetailCount;
            }
            // Blocks until every queued task has reported completion; HeightData is complete only
            // after this.
            do { } while (detailCount < maxDetailCount);

            // Clearing the terrain generator's caches and forcing a collection frees that memory
            // before the biome pass queues its tasks.
            GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.ClearCaches();
            GC.Collect();

            // The second pass follows the height pass's pattern with its own counters. It fills
            // BiomeData with the biome generator's value cast to a byte.
            int runningDetailThreads2 = 0;
            Instance.SetMessage($"Generating Detail Biome Data", true);
            int detailCount2 = 0;
            int lastFullPerc2 = 0;
            try
            {
                for (int i = 0; i < GenerationRules.Instance.Sockets.GetLength(0); i++)
                {
                    for (int j = 0; j < GenerationRules.Instance.Sockets.GetLength(1); j++)
                    {
                        ThreadManager.AddSingleTask(delegate (ThreadManager.TaskInfo _taskInfo)
                        {
                            int m = ((Vector2i)_taskInfo.parameter).x;
                            int n = ((Vector2i)_taskInfo.parameter).y;

                            Interlocked.Increment(ref runningDetailThreads2);
                            for (int x = 0; x < 8; x++)
                            {
                                for (int z = 0; z < 8; z++)
                                {
                                    int wx = m * 8 + x;
                                    int wy = n * 8 + z;

                                    if (wx < GenerationRules.Instance.WorldSize && wy < GenerationRules.Instance.WorldSize)
                                    {
                                        GenerationRules.Instance.BiomeData[wx, wy] = (byte)GenerationRules.Instance.RuleInstance.CurrentBiomeGenerator.GetValue(wx, wy, 1);
                                    }
                                }
                            }
                        }, new Vector2i(i, j), new ThreadManager.ExitCallbackTask(delegate (ThreadManager.TaskInfo _taskInfo, Exception _exception)
                        {
                            Interlocked.Increment(ref detailCount2);
                            Interlocked.Decrement(ref runningDetailThreads2);
                            int perc = Mathf.FloorToInt((detailCount2 / (float)maxDetailCount) * 100);
                            Instance.SetMessage(string.Format("Generating Detail Biome Data\n{0}%", perc.ToString()), GenerationRules.Instance.DediVerbose && GameManager.IsDedicatedServer && lastFullPerc2 != perc);
                            lastFullPerc2 = perc;
                        }), true, true);
                        do { } while (runningDetailThreads2 > allowedThreads);
                    }


                }
            }
            catch (Exception _e)
            {
                Log.Error(_e.Message);
                Log.Error(_e.StackTrace);
                detailCount2 = maxDetailCount;
            }
            // BiomeData is complete only once every biome task has reported.
            do { } while (detailCount2 < maxDetailCount);

            // Biome caches and the stamp set are released after the last generator sampling in
            // this method. Generate loads the stamps again on the next run.
            GenerationRules.Instance.RuleInstance.CurrentBiomeGenerator.ClearCaches();
            LibNoise.StampManager.UnloadStamps();
            GC.Collect();

            Instance.SetMessage("Generating Socket Data", true);

            try
            {

                for (int i = 0; i < GenerationRules.Instance.Sockets.GetLength(0); i++)
                {
                    for (int j = 0; j < GenerationRules.Instance.Sockets.GetLength(1); j++)
                    {
                        // Each grid slot gets a new Socket for its index; the socket pass below
                        // and every later stage read these objects.
                        GenerationRules.Instance.Sockets[i, j] = new Socket(i, j, true);

                        // Off a dedicated server, this throttle runs for every socket. On a
                        // dedicated server it runs only when the processed count, TotalSocketCount
                        // minus SocketsLeftToProcess, is a multiple of logPoint, for example at 0
                        // and at 16777216.
                        if (!GameManager.IsDedicatedServer || (GenerationRules.Instance.TotalSocketCount - SocketsLeftToProcess) % logPoint == 0)
                        {
                            do { } while (RunningSocketThreads > allowedThreads);
                        }
                    }


                }
                // Waits for the remaining-socket counter, set to TotalSocketCount above, to reach
                // zero before the sockets are read.
                do { } while (SocketsLeftToProcess > 0);
            }
            catch (Exception _e)
            {
                Log.Error(_e.Message);
                Log.Error(_e.StackTrace);
            }

            GC.Collect();

            // Per-socket pass that sets population density, water, downhill flow and smoothness.
            // Progress is reported at most every two seconds.
            float current = 0;
            MicroStopwatch msDisplayTimer = new MicroStopwatch(true);
            for (int i = 0; i < GenerationRules.Instance.Sockets.GetLength(0); i++)
            {
                for (int j = 0; j < GenerationRules.Instance.Sockets.GetLength(1); j++)
                {
                    current++;
                    if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                    {
                        msDisplayTimer.ResetAndRestart();
                        Instance.SetMessage(string.Format("Generating Water Data\n{0}%", Mathf.FloorToInt((current / (GenerationRules.Instance.Sockets.GetLength(0) * GenerationRules.Instance.Sockets.GetLength(1))) * 100)), true);
                    }
                    Socket socket = GenerationRules.Instance.Sockets[i, j];
                    // The noise value v is mapped by (v + 1) / 2, clamped to 0..1 and scaled to a
                    // byte. For example, v = 0 gives 127.5, which is truncated to 127.
                    socket.PopulationDensity = (byte)(Mathf.Clamp01(((float)populationDensityMap.GetValue(i, 0, j) + 1) * 0.5f) * 255f);
                    // Every density is raised by 64 and capped at 255. So 127 becomes 191, and
                    // anything from 191 up ends at 255.
                    socket.PopulationDensity = (byte)Mathf.Clamp(socket.PopulationDensity + 64, 0, 255);
                    socket.DownhillFlowVector = Vector2i.zero;
                    int smoothness = 0;
                    int downhill = 0;
                    bool waterTest = false;
                    // A socket is water when any of its 64 cells has a floored height at or below
                    // the terrain water level. The search stops at the first such cell.
                    for (int x = 0; x < 8; x++)
                    {
                        for (int y = 0; y < 8; y++)
                        {
                            int wx = i * 8 + x;
                            int wy = j * 8 + y;
                            if (Mathf.FloorToInt(GenerationRules.Instance.HeightData[wx, wy]) <= GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel)
                            {
                                waterTest = true;
                                break;
                            }
                        }
                        if (waterTest)
                            break;
                    }
                    if (waterTest)
                    {
                        socket.AddFlag(Socket.TypeFlags.Water);
                        socket.Smoothness = 0;
                        socket.WaterLevel = (byte)GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel;
                    }

                    Vector2i flowVector = Vector2i.zero;
                    int neighbors = 0;

                    // Each of the eight neighbours is checked; neighbours that fall outside the
                    // grid are skipped.
                    for (int h = 0; h < Socket.NeighborsEightWay.Count; h++)
                    {
                        if (socket.GetNeighborSocket((Socket.DirEightWay)h, out Socket neighborSocket))
                        {
                            // Each lower neighbour adds its direction offset to the flow sum.
                            if (neighborSocket.Height < socket.Height)
                            {
                                flowVector += Socket.NeighborsEightWay[h];
                                neighbors++;
                            }
                            // Smoothness considers only non-water neighbours and counts those
                            // within 1.0 in height.
                            if (!neighborSocket.HasFlag(Socket.TypeFlags.Water))
                            {
                                if (Mathf.Abs(socket.Height - neighborSocket.Height) <= 1.0f)
                                    smoothness++;
                                downhill++;
                            }
                        }
                    }
                    // The flow is averaged with integer division, which truncates toward zero.
                    // Lower neighbours at (1,0) and (1,1) sum to (2,1) and give (1,0).
                    if (neighbors > 0)
                        socket.DownhillFlowVector = new Vector2i(flowVector.x / neighbors, flowVector.y / neighbors);
                    // Smoothness is the ratio of level neighbours to non-water neighbours, scaled
                    // to 255: 6 of 8 gives 191.25, stored as 191.
                    socket.Smoothness = (byte)(((float)smoothness / (float)downhill) * 255.0f);
                }
            }

            // Radiation is built only when biomes are generated. Each 16×16 block starts at 0. It
            // becomes 3 when it lies near an edge and the socket at its corner is either absent or
            // water. Land sockets near the edge keep 0, and so does every block away from the
            // edges.
            if (GenerationRules.Instance.GenerateBiomes)
            {
                for (int x = 0; x < GenerationRules.Instance.RadiationData.GetLength(0); x++)
                {
                    for (int z = 0; z < GenerationRules.Instance.RadiationData.GetLength(1); z++)
                    {
                        GenerationRules.Instance.RadiationData[x, z] = 0;
                        GenerationRules.Instance.TryGetSocketByWorldPos(x * 16, z * 16, out Socket tryGetSocketByWorldPos);
                        if (tryGetSocketByWorldPos == null)
                        {
                            // The x < 10 test marks the first ten columns. With a 512-wide array,
                            // the far test marks columns 503 to 511.
                            if (x < 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            else if (x > GenerationRules.Instance.RadiationData.GetLength(0) - 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            if (z < 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            else if (z > GenerationRules.Instance.RadiationData.GetLength(0) - 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                        }
                        else if (tryGetSocketByWorldPos.HasFlag(Socket.TypeFlags.Water))
                        {
                            if (x < 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            else if (x > GenerationRules.Instance.RadiationData.GetLength(0) - 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            if (z < 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                            else if (z > GenerationRules.Instance.RadiationData.GetLength(0) - 10)
                                GenerationRules.Instance.RadiationData[x, z] = 3;
                        }
                    }
                }
            }

            initializeSockets.Stop();
            SetMessage(string.Format("Socket data generation took {0} minutes {1} seconds", (int)initializeSockets.Elapsed.TotalMinutes, initializeSockets.Elapsed.Seconds), true);
        }

        private void GenerateHighways()
        {
        }

        private void GenerateInterstates()
        {
            MicroStopwatch sw = new MicroStopwatch(true);

            RandomNumberGenerator rand = GenerationRules.Instance.Random;
            int sizeX = GenerationRules.Instance.Sockets.GetLength(0);
            int sizeY = GenerationRules.Instance.Sockets.GetLength(1);

            int minSmoothness = 160;

            Vector2i point0 = new Vector2i((int)((rand.NextFloat(0.25f, 0.75f) * sizeX)), sizeY - radiationBorderInSockets);
            Vector2i point1 = new Vector2i((int)((rand.NextFloat(0.25f, 0.75f) * sizeX)), radiationBorderInSockets);
            bool socketFound = false;
            for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(1); x++)
            {
                for (int y = GenerationRules.Instance.Sockets.GetLength(0) / 2 - MaxRunningSocketThreads; y <= GenerationRules.Instance.Sockets.GetLength(0) / 2 + MaxRunningSocketThreads; y++)
                {
                    if (GenerationRules.Instance.Sockets[y, x].Smoothness > minSmoothness)
                    {
                        point0 = new Vector2i(y, x);
                        socketFound = true;
                        break;
                    }
                }
                if (socketFound)
                    break;

            }

            socketFound = false;
            for (int x = GenerationRules.Instance.Sockets.GetLength(1) - 1; x >= 0; x--)
            {
                for (int y = GenerationRules.Instance.Sockets.GetLength(0) / 2 - MaxRunningSocketThreads; y <= GenerationRules.Instance.Sockets.GetLength(0) / 2 + MaxRunningSocketThreads; y++)
                {
                    if (GenerationRules.Instance.Sockets[y, x].Smoothness > minSmoothness)
                    {
                        point1 = new Vector2i(y, x);
                        socketFound = true;
                        break;
                    }
                }
                if (socketFound)
                    break;

            }


            Vector2i point2 = new Vector2i(sizeX - radiationBorderInSockets, (int)((rand.NextFloat(0.25f, 0.75f) * sizeY)));
            Vector2i point3 = new Vector2i(radiationBorderInSockets, (int)((rand.NextFloat(0.25f, 0.75f) * sizeY)));

            socketFound = false;
            for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(0); x++)
            {
                for (int y = GenerationRules.Instance.Sockets.GetLength(1) / 2 - MaxRunningSocketThreads; y <= GenerationRules.Instance.Sockets.GetLength(1) / 2 + MaxRunningSocketThreads; y++)
                {
                    if (GenerationRules.Instance.Sockets[x, y].Smoothness > minSmoothness)
                    {
                        point2 = new Vector2i(x, y);
                        socketFound = true;
                        break;
                    }
                }
                if (socketFound)
                    break;

            }
            socketFound = false;
            for (int x = GenerationRules.Instance.Sockets.GetLength(0) - 1; x >= 0; x--)
            {
                for (int y = GenerationRules.Instance.Sockets.GetLength(1) / 2 - MaxRunningSocketThreads; y <= GenerationRules.Instance.Sockets.GetLength(1) / 2 + MaxRunningSocketThreads; y++)
                {
                    if (GenerationRules.Instance.Sockets[x, y].Smoothness > minSmoothness)
                    {
                        point3 = new Vector2i(x, y);
                        socketFound = true;
                        break;
                    }
                }
                if (socketFound)
                    break;
            }

            Socket start0 = GenerationRules.Instance.Sockets[point0.x, point0.y];
            Socket end0 = GenerationRules.Instance.Sockets[point1.x, point1.y];
            Socket start1 = GenerationRules.Instance.Sockets[point2.x, point2.y];
            Socket end1 = GenerationRules.Instance.Sockets[point3.x, point3.y];

            paths.Add(new Path(start0, end0, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(start1, end1, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(end0, start0, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(end1, start1, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(start0, start1, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(start1, end0, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(end0, end1, 4, Socket.TypeFlags.Highway));
            paths.Add(new Path(end1, start0, 4, Socket.TypeFlags.Highway));

            highways.AddRange(paths);

            sw.Stop();
            SetMessage(string.Format("World Highway data generation took {0} seconds", sw.ElapsedMilliseconds / 1000), true);
        }
        /// <summary>
        /// Branches country roads off each highway step that is at least 50 sockets from every grid
        /// edge and is not a street, hub, lot, bridge or water socket. Each such step yields two
        /// roads perpendicular to the local highway direction, with their far ends clamped to that
        /// margin. The walk then skips ahead by offsetr steps. Along the way it rebuilds
        /// PlayerSpawns from scratch and places up to counts spawns.
        /// </summary>
        private void GenerateCountryRoads()
        {
            Vector2i dir = Vector2i.zero;
            int pCountryRoadSockSize = 2;
            int offset = 200;
            // The skip after each branch point scales with world size: 40 steps on an 8192 world,
            // 20 on a 4096 world.
            int offsetr = Mathf.RoundToInt(40 * (GenerationRules.Instance.WorldSize / 8192.0f));
            // The spawn budget grows with world size: 8192 × 0.0057 = 46.69, rounded up to 47.
            int counts = Mathf.CeilToInt(GenerationRules.Instance.WorldSize * 0.0057f);
            countryRoads = new List<Path>();

            GenerationRules.Instance.PlayerSpawns = new List<PlayerSpawn>();

            for (int i = 0; i < highways.Count; i++)
            {
                // Stops one step short of the end, because the direction is taken toward the next
                // socket.
                for (int j = 0; j < highways[i].SocketPath.Count - 1; j++)
                {
                    // Branch length in sockets is redrawn at each step from Range(80, 100) and
                    // scaled by WorldSize / 8192. A draw of 90 becomes 45 on a 4096 world.
                    offset = Mathf.FloorToInt(GenerationRules.Instance.Random.Range(80, 100) * (GenerationRules.Instance.WorldSize / 8192.0f));
                    if (highways[i].SocketPath[j].IndexX >= MaxRunningSocketThreads &&
                        highways[i].SocketPath[j].IndexX < GenerationRules.Instance.Sockets.GetLength(0) - MaxRunningSocketThreads &&
                        highways[i].SocketPath[j].IndexY >= MaxRunningSocketThreads &&
                        highways[i].SocketPath[j].IndexY < GenerationRules.Instance.Sockets.GetLength(1) - MaxRunningSocketThreads &&
                        !highways[i].SocketPath[j].HasFlag(Socket.TypeFlags.Street) &&
                        !highways[i].SocketPath[j].HasFlag(Socket.TypeFlags.Hub) &&
                        !highways[i].SocketPath[j].HasFlag(Socket.TypeFlags.Lot) &&
                        !highways[i].SocketPath[j].HasFlag(Socket.TypeFlags.Bridge) &&
                        !highways[i].SocketPath[j].HasFlag(Socket.TypeFlags.Water))
                    {
                        // The step direction decides which axes the branches follow.
                        dir = highways[i].SocketPath[j + 1].Index - highways[i].SocketPath[j].Index;
                        if (dir.x != 0 && dir.y == 0)
                        {
                            // For a highway running along x, the branches go both ways in y. Each
                            // end is clamped to stay at least 50 sockets inside the grid.
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[highways[i].SocketPath[j].IndexX, Mathf.Min(GenerationRules.Instance.Sockets.GetLength(1) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY + offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[highways[i].SocketPath[j].IndexX, Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY - offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));
                        }
                        else if (dir.y != 0 && dir.x == 0)
                        {
                            // For a highway running along y, the branches go both ways in x,
                            // clamped the same way.
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Min(GenerationRules.Instance.Sockets.GetLength(0) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX + offset), highways[i].SocketPath[j].IndexY], pCountryRoadSockSize, Socket.TypeFlags.Country));
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX - offset), highways[i].SocketPath[j].IndexY], pCountryRoadSockSize, Socket.TypeFlags.Country));

                        }
                        else if ((dir.y > 0 && dir.x > 0) || (dir.y < 0 && dir.x < 0))
                        {
                            // For a diagonal whose components have matching signs, the branches
                            // run along the other diagonal, toward (-x, +y) and (+x, -y).
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX - offset), Mathf.Min(GenerationRules.Instance.Sockets.GetLength(1) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY + offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Min(GenerationRules.Instance.Sockets.GetLength(0) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX + offset), Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY - offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));

                        }
                        else if ((dir.y < 0 && dir.x > 0) || (dir.y > 0 && dir.x < 0))
                        {

                            // For a diagonal whose components have opposite signs, the branches
                            // run toward (+x, +y) and (-x, -y).
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Min(GenerationRules.Instance.Sockets.GetLength(0) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX + offset), Mathf.Min(GenerationRules.Instance.Sockets.GetLength(1) - MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY + offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));
                            countryRoads.Add(new Path(highways[i].SocketPath[j], GenerationRules.Instance.Sockets[Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexX - offset), Mathf.Max(MaxRunningSocketThreads, highways[i].SocketPath[j].IndexY - offset)], pCountryRoadSockSize, Socket.TypeFlags.Country));

                        }


                        // A spawn is added with about a 50% chance. It needs spawns left and a
                        // socket that is not in the WASTELAND biome, more than 100 sockets from
                        // every grid edge.
                        if (highways[i].SocketPath[j].IndexX > 100 && highways[i].SocketPath[j].IndexX < GenerationRules.Instance.Sockets.GetLength(0) - 100 &&
                            highways[i].SocketPath[j].IndexY > 100 && highways[i].SocketPath[j].IndexY < GenerationRules.Instance.Sockets.GetLength(1) - 100 &&
                            counts > 0 && GenerationRules.Instance.Random.Range(0.0f, 1.0f) > 0.5f && highways[i].SocketPath[j].Biome != WASTELAND)
                        {
                            counts--;
                            GenerationRules.Instance.PlayerSpawns.Add(new PlayerSpawn(new Vector3(highways[i].SocketPath[j].Area.x, highways[i].SocketPath[j].Height, highways[i].SocketPath[j].Area.y), GenerationRules.Instance.Random.Range(0, 360)));
                        }
                        // With the loop's own increment, the next branch point is offsetr + 1
                        // steps on, which is 41 on an 8192 world. Steps that fail the checks
                        // advance by one only.
                        j += offsetr;
                    }
                }
            }
            // Country roads also join the full path list that the export draws into the road map.
            paths.AddRange(countryRoads);
        }


        private void GenerateWildernessPOIs2()
        {
        }
        /// <summary>
        /// Walks the country roads in seeded, shuffled order and, at each interior step, tries to
        /// place wilderness POIs beside the road with SocketUtils.PlaceRandomPOI. A successful
        /// placement stretches the step to three times the lot's size, so the next attempt starts
        /// past it. Diagonal placements also get a gravel driveway path beside the lot. Placed lots
        /// go into both lots and wildernessPOIs.
        /// </summary>
        private void GenerateWildernessPOIs()
        {
            // while running though country roads, see if we have enough open space to generate a poi


            Vector2i dir = Vector2i.zero;
            // The 50-socket margin also keeps the ±1 and ±2 neighbour offsets used below inside
            // the grid.
            int margin = MaxRunningSocketThreads;
            int offset = 1;

            // Shuffling with the world seed keeps the placement order the same for equal seeds.
            XUtils.Shuffle(GenerationRules.Instance.Seed, ref countryRoads);

            for (int i = 0; i < countryRoads.Count; i++)
            {
                // Starts at 1 and stops before the last step, skipping the road's endpoints and
                // keeping j + 1 valid for the direction.
                for (int j = 1; j < countryRoads[i].SocketPath.Count - 1; j += offset)
                {
                    // Reset at each step so that a failed placement advances by a single socket.
                    offset = 1;
                    if (countryRoads[i].SocketPath[j].IndexX >= margin &&
                        countryRoads[i].SocketPath[j].IndexX < GenerationRules.Instance.Sockets.GetLength(0) - margin &&
                        countryRoads[i].SocketPath[j].IndexY >= margin &&
                        countryRoads[i].SocketPath[j].IndexY < GenerationRules.Instance.Sockets.GetLength(1) - margin &&
                        !countryRoads[i].SocketPath[j].HasFlag(Socket.TypeFlags.Street) &&
                        !countryRoads[i].SocketPath[j].HasFlag(Socket.TypeFlags.Bridge) &&
                        !countryRoads[i].SocketPath[j].HasFlag(Socket.TypeFlags.Hub))
                    {
                        dir = countryRoads[i].SocketPath[j + 1].Index - countryRoads[i].SocketPath[j].Index;
                        // The road height, rounded up, is passed along as the height for the POI.
                        float height = Mathf.CeilToInt(countryRoads[i].SocketPath[j].Height);
                        if (dir.x != 0 && dir.y == 0)
                        {

                            // For a road along x, the sockets one step up and one step down in y
                            // are tried, each side with its own argument value.
                            Lot PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX, countryRoads[i].SocketPath[j].IndexY + 1], GenerationRules.Instance.Seed, null, 2, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                // Skips ahead three lot widths, so a lot 4 sockets wide gives 12.
                                offset = PlacedLot.SizeInSockets.x * 3;
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                            }
                            PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX, countryRoads[i].SocketPath[j].IndexY - 1], GenerationRules.Instance.Seed, null, 0, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                // When both sides succeed, the larger skip wins.
                                offset = Mathf.Max(offset, PlacedLot.SizeInSockets.x * 3);
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                            }
                        }
                        else if (dir.y != 0 && dir.x == 0)
                        {
                            // For a road along y, the same is done with the sockets one step to
                            // each side in x, and the skip is measured by the lot's y size.
                            Lot PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX + 1, countryRoads[i].SocketPath[j].IndexY], GenerationRules.Instance.Seed, null, 1, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                offset = PlacedLot.SizeInSockets.y * 3;
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                            }
                            PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX - 1, countryRoads[i].SocketPath[j].IndexY], GenerationRules.Instance.Seed, null, 3, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                offset = Mathf.Max(offset, PlacedLot.SizeInSockets.y * 3);
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                            }
                        }
                        else if ((dir.y > 0 && dir.x > 0) || (dir.y < 0 && dir.x < 0))
                        {
                            // For a diagonal with matching signs, the socket two steps toward (-x,
                            // +y) is tried first; only if that fails is the socket two steps
                            // toward (+x, -y) tried.
                            Lot PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX - 2, countryRoads[i].SocketPath[j].IndexY + 2], GenerationRules.Instance.Seed, null, 2, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                // The skip comes from the lot area: a 4 × 9 lot gives sqrt 36 = 6,
                                // so 18 sockets.
                                offset = (int)Mathf.Sqrt(PlacedLot.SizeInSockets.x * PlacedLot.SizeInSockets.y) * 3;
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                                // The driveway runs along the row at the spawn socket's y minus
                                // one, from one column before the lot to one column past its last
                                // column.
                                Path pl = new Path(GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x - 1, PlacedLot.SpawnSocketIndex.y - 1],
                                    GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x + PlacedLot.SizeInSockets.x, PlacedLot.SpawnSocketIndex.y - 1],
                                    2, Socket.TypeFlags.GravelDriveway);
                                if (pl != null)
                                {
                                    paths.Add(pl);
                                }
                            }
                            else
                            {
                                // The opposite side, used only when the first placement fails. Its
                                // driveway runs along the row just past the lot's far y edge.
                                PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX + 2, countryRoads[i].SocketPath[j].IndexY - 2], GenerationRules.Instance.Seed, null, 0, "wilderness", "", true, height);
                                if (PlacedLot != null)
                                {
                                    offset = Mathf.Max(offset, (int)Mathf.Sqrt(PlacedLot.SizeInSockets.x * PlacedLot.SizeInSockets.y) * 3);
                                    lots.Add(PlacedLot);
                                    wildernessPOIs.Add(PlacedLot);
                                    Path pl = new Path(GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x - 2, PlacedLot.SpawnSocketIndex.y + PlacedLot.SizeInSockets.y],
                                        GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x + PlacedLot.SizeInSockets.x + 1, PlacedLot.SpawnSocketIndex.y + PlacedLot.SizeInSockets.y],
                                        2, Socket.TypeFlags.GravelDriveway);
                                    if (pl != null)
                                    {
                                        paths.Add(pl);
                                    }
                                }
                            }
                        }
                        else if ((dir.y < 0 && dir.x > 0) || (dir.y > 0 && dir.x < 0))
                        {
                            // For a diagonal with opposite signs, the socket two steps toward (+x,
                            // +y) is tried, else the one two steps toward (-x, -y); driveways are
                            // built beside the lot in the same way.
                            Lot PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX + 2, countryRoads[i].SocketPath[j].IndexY + 2], GenerationRules.Instance.Seed, null, 2, "wilderness", "", true, height);
                            if (PlacedLot != null)
                            {
                                offset = (int)Mathf.Sqrt(PlacedLot.SizeInSockets.x * PlacedLot.SizeInSockets.y) * 3;
                                lots.Add(PlacedLot);
                                wildernessPOIs.Add(PlacedLot);
                                Path pl = new Path(GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x - 2, PlacedLot.SpawnSocketIndex.y - 1],
                                    GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x + PlacedLot.SizeInSockets.x, PlacedLot.SpawnSocketIndex.y - 1],
                                    2, Socket.TypeFlags.GravelDriveway);
                                if (pl != null)
                                {
                                    paths.Add(pl);
                                }
                            }
                            else
                            {
                                PlacedLot = SocketUtils.PlaceRandomPOI(GenerationRules.Instance.Sockets[countryRoads[i].SocketPath[j].IndexX - 2, countryRoads[i].SocketPath[j].IndexY - 2], GenerationRules.Instance.Seed, null, 0, "wilderness", "", true, height);
                                if (PlacedLot != null)
                                {
                                    offset = Mathf.Max(offset, (int)Mathf.Sqrt(PlacedLot.SizeInSockets.x * PlacedLot.SizeInSockets.y) * 3);
                                    lots.Add(PlacedLot);
                                    wildernessPOIs.Add(PlacedLot);
                                    Path pl = new Path(GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x - 1, PlacedLot.SpawnSocketIndex.y - 1],
                                        GenerationRules.Instance.Sockets[PlacedLot.SpawnSocketIndex.x + PlacedLot.SizeInSockets.x + 1, PlacedLot.SpawnSocketIndex.y - 1],
                                        2, Socket.TypeFlags.GravelDriveway);
                                    if (pl != null)
                                    {
                                        paths.Add(pl);
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The accessors return the live lists, not copies; after Cleanup, paths and lots are null.
        /// </summary>
        public List<Path> GetPaths()
        {
            return paths;
        }

        public List<Lot> GetLots()
        {
            return lots;
        }
        public List<Path> GetHighways()
        {
            return highways;
        }
        /// <summary>
        /// Picks town sites on a coarse 8×8 grid over the world and builds a town at each accepted
        /// site. Candidate cells are filtered by height, shuffled by seed and visited once. Each
        /// draws a size that makes it a city, town or rural hub, and the kind is downgraded when
        /// its limit is reached. A site is used only when its centre socket is dry, its bounds
        /// clear every earlier town and the builder manages a layout. Afterwards every town runs
        /// its highways, and then every town generates its lots.
        /// </summary>
        private void GenerateTowns()
        {
            MicroStopwatch towns = new MicroStopwatch(true);

            int sizeX = 8;
            int sizeY = 8;

            float[,] detailMap = new float[sizeX, sizeY];

            SetMessage(string.Format("Town Generation: Generating Low Detail Map"), false);
            for (int i = 0; i < detailMap.GetLength(0); i++)
            {
                float x = ((float)i / (float)detailMap.GetLength(0));
                for (int j = 0; j < detailMap.GetLength(1); j++)
                {
                    float y = ((float)j / (float)detailMap.GetLength(1));
                    // Each coarse cell takes the height at its lower corner. On an 8192 world,
                    // cell (3, 5) samples HeightData[3072, 5120].
                    detailMap[i, j] = GenerationRules.Instance.HeightData[Mathf.FloorToInt(x * GenerationRules.Instance.WorldSize), Mathf.FloorToInt(y * GenerationRules.Instance.WorldSize)];
                }
            }

            // The city, town and hub limits are 2, 5 and 10 by default, 1, 2 and 5 below a world
            // size of 5000, and 4, 10 and 15 above 10000.
            int maxCityCount = 2;
            int maxTownCount = 5;
            int maxHubCount = 10;
            if (GenerationRules.Instance.WorldSize < 5000)
            {
                maxCityCount = 1;
                maxTownCount = 2;
                maxHubCount = 5;
            }
            if (GenerationRules.Instance.WorldSize > 10000)
            {
                maxCityCount = 4;
                maxTownCount = 10;
                maxHubCount = 15;
            }
            int cityCount = 0;
            int townCount = 0;
            int hubCount = 0;
            List<Vector2i> cellPointRules = new List<Vector2i>();
            // Only the inner cells 1 to 6 are candidates, and only when their height is above
            // water level + 4 and at most water level + 40.
            for (int i = 1; i < detailMap.GetLength(0) - 1; i++)
            {
                for (int j = 1; j < detailMap.GetLength(1) - 1; j++)
                {
                    if (detailMap[i, j] <= GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 4 || detailMap[i, j] > GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 40)
                        continue;
                    cellPointRules.Add(new Vector2i(i, j));
                }
            }

            XUtils.Shuffle(GenerationRules.Instance.Seed, ref cellPointRules);


            for (int i = 0; i < cellPointRules.Count; i++)
            {
                int sx = cellPointRules[i].x;
                int sy = cellPointRules[i].y;
                GenerationRules.Instance.CurrentRuleset.GetRandomCellRule(cellPointRules[i], GenerationRules.Instance.Seed);

                int minHubDist = 512;
                int townHubDist = 768;
                int maxHubDist = 1024;

                // The size in world units is drawn between 512 and 1024 and later divided by 8 to
                // give a size in sockets.
                int testHubSize = GenerationRules.Instance.Random.NextInt(minHubDist, maxHubDist);
                bool isCity = false;
                bool isTown = false;
                bool isHub = false;

                // The thresholds are 512 + (1024 - 512) × 0.6667 ≈ 853 for a city and ≈ 683 for a
                // town.
                if (testHubSize >= minHubDist + (maxHubDist - minHubDist) * 0.66666f)
                    isCity = true;
                else if (testHubSize >= minHubDist + ((maxHubDist - minHubDist) * 0.3333f))
                    isTown = true;

                // A city over its limit becomes a town of size 768. A town over its limit,
                // including one just downgraded, becomes a rural hub of size 512.
                if (isCity && cityCount >= maxCityCount)
                {
                    testHubSize = townHubDist;

                    isTown = true;
                    isCity = false;
                }
                if (isTown && townCount >= maxTownCount)
                {
                    testHubSize = minHubDist;

                    isTown = false;
                    isHub = true;
                }

                // Sites flagged isHub are skipped once maxHubCount hubs exist.
                if (!isHub || hubCount < maxHubCount)
                {
                    // The site centre is the cell's middle plus a random shift of up to 128. Cell
                    // 3 on an 8192 world gives 3 × 1024 + 512 = 3584 before the shift.
                    int xx = sx * (GenerationRules.Instance.WorldSize / 8) + (GenerationRules.Instance.WorldSize / 8) / 2 + GenerationRules.Instance.Random.NextInt(-128, 128);
                    int yy = sy * (GenerationRules.Instance.WorldSize / 8) + (GenerationRules.Instance.WorldSize / 8) / 2 + GenerationRules.Instance.Random.NextInt(-128, 128);
                    if (GenerationRules.Instance.TryGetSocketByWorldPos(xx, yy, out Socket center, false))
                    {
                        if (!center.HasFlag(Socket.TypeFlags.Water))
                        {
                            string hubName = "rural";
                            if (isCity)
                                hubName = "city";
                            else if (isTown)
                                hubName = "town";
                            // The footprint in sockets is size / 8, so 768 gives 96 × 96. The hub
                            // rule comes from the cell rule at the centre socket, both picked with
                            // the world seed.
                            townBuilder = new SocketTownBuilder(center.Index, new Vector2i(testHubSize / 8, testHubSize / 8), WorldGenerationRules.Instance.CurrentRuleset.GetRandomCellRule(center.Index, GenerationRules.Instance.Seed).GetRandomHubRule(new Vector2(center.Index.x, center.Index.y), GenerationRules.Instance.Seed), hubName);
                            bool townAreaIsClear = true;
                            // The site is rejected if an earlier town contains this town's centre
                            // or overlaps its bounds.
                            for (int j = 0; j < TownBuilders.Count; j++)
                            {
                                if (TownBuilders[j].townBounds.Contains(townBuilder.townBounds.center) || TownBuilders[j].townBounds.Overlaps(townBuilder.townBounds))
                                {
                                    townAreaIsClear = false;
                                    break;
                                }
                            }
                            // The layout gets the coarse cell height plus one as its base. The
                            // counts rise only for towns that were actually laid out.
                            if (townAreaIsClear && townBuilder.GenerateTownLayout(detailMap[sx, sy] + 1))
                            {
                                if (isCity)
                                    cityCount++;
                                else if (isTown)
                                    townCount++;
                                else
                                    hubCount++;
                                TownBuilders.Add(townBuilder);
                                paths.AddRange(townBuilder.getPaths());
                            }

                            GC.Collect();
                        }
                    }
                }
            }

            // Highways run only after all towns exist. Each builder's highway paths go into both
            // paths and highways, which GenerateCountryRoads reads next.
            for (int i = 0; i < TownBuilders.Count; i++)
            {
                List<Path> highwayPaths = TownBuilders[i].RunHighway();
                this.paths.AddRange(highwayPaths);
                highways.AddRange(highwayPaths);
            }

            for (int i = 0; i < TownBuilders.Count; i++)
            {
                TownBuilders[i].GenerateLots();
                lots.AddRange(TownBuilders[i].getLots());
                // The builder slot is cleared once its lots are copied; the list keeps its length,
                // but its entries become null.
                TownBuilders[i] = null;
            }

            towns.Stop();
            SetMessage(string.Format("Hub data generation took {0} seconds", towns.ElapsedMilliseconds / 1000), true);
        }

        /// <summary>
        /// Reloads every XML synchronously, but only when gameXMLsNeedCleanup is set.
        /// </summary>
        private void cleanup()
        {
            if (!gameXMLsNeedCleanup)
            {
                return;
            }
            WorldStaticData.Cleanup();
            ThreadManager.RunCoroutineSync(WorldStaticData.LoadAllXmlsCo());
        }


        /// <summary>
        /// Main-thread coroutine that turns the generated data into files under
        /// UserDataFolder/GeneratedWorlds and the world name. Off a dedicated server, it yields a
        /// frame at each stage and every two seconds inside long loops so the progress window can
        /// redraw. A dedicated server runs it straight through without yielding. The stages run in
        /// order: terrain blend, biome and radiation maps, road map with road smoothing, heightmap
        /// and water sources, POIs, water sources, spawns, the TTW file, map info and a text
        /// summary. It ends by clearing state and either refreshing an open preview or marking the
        /// map ready to load.
        /// </summary>
        public IEnumerator ExportGeneratedWorldData()
        {
            SetMessage(string.Format("Exporting Generated Data"), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }
            MicroStopwatch sw = new MicroStopwatch(true);

            string worldpath = GamePrefs.GetString(EnumGamePrefs.UserDataFolder) + "/GeneratedWorlds/" + GenerationRules.Instance.WorldName;
            Directory.CreateDirectory(worldpath);


            MicroStopwatch msDisplayTimer = new MicroStopwatch(true);
            int logCount;

            // Heights near lots are pulled toward socket heights. Each cell blends four corner
            // values across its socket, taken from this socket and its +x, +z and +x+z neighbours.
            // A corner uses the socket's Height when that socket is a lot or has UseSocketHeight,
            // and the cell's own terrain height otherwise.
            if (GenerationRules.Instance.GenerateTerrain)
            {
                SetMessage(string.Format("Exporting Generated Data\nWriting Terrain to Heightmap"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }

                int maxCount = (GenerationRules.Instance.HeightData.GetLength(0) * GenerationRules.Instance.HeightData.GetLength(1));
                logCount = 1;

                for (int x = 0; x < GenerationRules.Instance.HeightData.GetLength(0); x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.HeightData.GetLength(1); y++)
                    {
                        if (GenerationRules.Instance.TryGetSocketByWorldPos(x, y, out Socket thisSocket))
                        {
                            float p = 0.0f;
                            float p2 = 0.0f;
                            float p3 = 0.0f;
                            float p4 = 0.0f;

                            if (thisSocket.HasFlag(Socket.TypeFlags.Lot) || thisSocket.HasFlag(Socket.TypeFlags.UseSocketHeight))
                                p = thisSocket.Height;
                            else
                                p = GenerationRules.Instance.HeightData[x, y];

                            p4 = GenerationRules.Instance.HeightData[x, y];
                            p3 = GenerationRules.Instance.HeightData[x, y];
                            p2 = GenerationRules.Instance.HeightData[x, y];

                            if (GenerationRules.Instance.TryGetSocketByGridPos(thisSocket.Index.x, thisSocket.Index.y + 1, out Socket socketZp1))
                            {
                                if (socketZp1.HasFlag(Socket.TypeFlags.Lot) || socketZp1.HasFlag(Socket.TypeFlags.UseSocketHeight))
                                    p4 = socketZp1.Height;
                            }
                            if (GenerationRules.Instance.TryGetSocketByGridPos(thisSocket.Index.x + 1, thisSocket.Index.y + 1, out Socket socketXp1Zp1))
                            {
                                if (socketXp1Zp1.HasFlag(Socket.TypeFlags.Lot) || socketXp1Zp1.HasFlag(Socket.TypeFlags.UseSocketHeight))
                                    p3 = socketXp1Zp1.Height;
                            }
                            if (GenerationRules.Instance.TryGetSocketByGridPos(thisSocket.Index.x + 1, thisSocket.Index.y, out Socket socketXp1))
                            {
                                if (socketXp1.HasFlag(Socket.TypeFlags.Lot) || socketXp1.HasFlag(Socket.TypeFlags.UseSocketHeight))
                                    p2 = socketXp1.Height;
                            }

                            // The blend fractions are the cell's position inside its socket, so x
                            // = 13 gives 13 % 8 / 8 = 0.625. HeightData is overwritten in place.
                            GenerationRules.Instance.HeightData[x, y] = XUtils.QuadLerp(p, p2, p3, p4,
                                Mathf.Clamp01((x % 8) / 8f),
                                Mathf.Clamp01((y % 8) / 8f));

                            logCount++;

                            // Progress messages and frame yields happen at most every two seconds.
                            if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                            {
                                msDisplayTimer.ResetAndRestart();
                                Instance.SetMessage(string.Format("Exporting Generated Data\nWriting Terrain to Heightmap {0}%", ((int)((float)logCount / (float)maxCount * 100)).ToString()), true);
                                if (!GameManager.IsDedicatedServer)
                                {
                                    yield return null;
                                }
                            }
                        }
                    }
                }
            }
            if (GenerationRules.Instance.GenerateBiomes)
            {
                SetMessage(string.Format("Exporting Generated Data\nWriting Biomes to Biome Map"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }
                int maxCount = (GenerationRules.Instance.BiomeMap.width * GenerationRules.Instance.BiomeMap.width);
                int current = 0;

                for (int x = 0; x < GenerationRules.Instance.BiomeMap.width; x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.BiomeMap.height; y++)
                    {
                        current++;
                        // Each cell's biome byte indexes BiomeColors, so every biome is drawn in
                        // its table colour.
                        GenerationRules.Instance.BiomeMap.SetPixel(x, y, GameUtils.UIntToColor(BiomeDefinition.BiomeColors[GenerationRules.Instance.BiomeData[x, y]], false));
                        if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                        {
                            msDisplayTimer.ResetAndRestart();
                            Instance.SetMessage(string.Format("Exporting Generated Data\nWriting Biome data to file {0}%", ((int)((float)current / (float)maxCount * 100)).ToString()), true);
                            if (!GameManager.IsDedicatedServer)
                            {
                                yield return null;
                            }
                        }
                    }
                }
                // The biome texture is applied and written only when OutputBiomes is set.
                if (GenerationRules.Instance.OutputBiomes)
                {
                    GenerationRules.Instance.BiomeMap.Apply();
                    File.WriteAllBytes(worldpath + "/biomes.png", GenerationRules.Instance.BiomeMap.EncodeToPNG());
                }

                SetMessage(string.Format("Exporting Generated Data\nWriting Radiation to Radiation Map"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }

                maxCount = GenerationRules.Instance.RadiationMap.width * GenerationRules.Instance.RadiationMap.width;
                current = 0;
                // Radiation values 0 to 3 are drawn black, green, blue and red. Values 1 to 3 also
                // tint the matching 16 × 16 block of the display texture, clipped at the texture
                // edges; a value of 0 leaves that block untouched.
                for (int x = 0; x < GenerationRules.Instance.RadiationMap.width; x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.RadiationMap.height; y++)
                    {
                        current++;
                        if (GenerationRules.Instance.RadiationData[x, y] == 0)
                            GenerationRules.Instance.RadiationMap.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f));
                        else if (GenerationRules.Instance.RadiationData[x, y] == 1)
                            GenerationRules.Instance.RadiationMap.SetPixel(x, y, new Color(0.0f, 1.0f, 0.0f));
                        else if (GenerationRules.Instance.RadiationData[x, y] == 2)
                            GenerationRules.Instance.RadiationMap.SetPixel(x, y, new Color(0.0f, 0.0f, 1.0f));
                        else if (GenerationRules.Instance.RadiationData[x, y] == 3)
                            GenerationRules.Instance.RadiationMap.SetPixel(x, y, new Color(1.0f, 0.0f, 0.0f));

                        for (int i = 0; i < 16; i++)
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if ((x * 16) + i >= GenerationRules.Instance.SplatMap3DisplayTex.width || (y * 16) + j >= GenerationRules.Instance.SplatMap3DisplayTex.height)
                                    continue;
                                if (GenerationRules.Instance.RadiationData[x, y] == 1)
                                    GenerationRules.Instance.SplatMap3DisplayTex.SetPixel((x * 16) + i, (y * 16) + j, new Color(0.0f, 0f, 1f, 1.0f));
                                else if (GenerationRules.Instance.RadiationData[x, y] == 2)
                                    GenerationRules.Instance.SplatMap3DisplayTex.SetPixel((x * 16) + i, (y * 16) + j, new Color(1.0f, 0.5f, 0f, 1.0f));
                                else if (GenerationRules.Instance.RadiationData[x, y] == 3)
                                    GenerationRules.Instance.SplatMap3DisplayTex.SetPixel((x * 16) + i, (y * 16) + j, new Color(1f, 0.0f, 0f, 1.0f));
                            }
                        }

                        if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                        {
                            msDisplayTimer.ResetAndRestart();
                            Instance.SetMessage(string.Format("Exporting Generated Data\nWriting Radiation data to file {0}%", ((int)((float)current / (float)maxCount * 100)).ToString()), true);
                            if (!GameManager.IsDedicatedServer)
                            {
                                yield return null;
                            }
                        }
                    }
                }
                // radiation.png is written whenever biomes were generated, with no separate output
                // flag.
                GenerationRules.Instance.RadiationMap.Apply();
                File.WriteAllBytes(worldpath + "/radiation.png", GenerationRules.Instance.RadiationMap.EncodeToPNG());

            }

            // Road output runs when any stage that produces roads was enabled.
            if (GenerationRules.Instance.GenerateInterstates || GenerationRules.Instance.GenerateHighways || GenerationRules.Instance.GenerateHubs)
            {
                SetMessage(string.Format("Exporting Generated Data\nWriting Roadmap to SplatMap3"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }

                // A fresh road map is allocated, and each path writes its own cells into it.
                GenerationRules.Instance.SplatMap3Data = new byte[GenerationRules.Instance.WorldSize, GenerationRules.Instance.WorldSize];

                for (int i = 0; i < paths.Count; i++)
                {
                    paths[i].DrawPathToRoadMap();
                }

                // Terrain under roads is smoothed with the road map as the mask, and the result
                // replaces HeightData before the heightmap export.
                GenerationRules.Instance.HeightData = XUtils.SmoothRoadTerrain(5, GenerationRules.Instance.HeightData, GenerationRules.Instance.SplatMap3Data, 4);

                int maxCount = GenerationRules.Instance.WorldSize * GenerationRules.Instance.WorldSize;
                int current = 1;

                for (int x = 0; x < GenerationRules.Instance.WorldSize; x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.WorldSize; y++)
                    {
                        Color c = Color.clear;
                        // A road map value of 0 shows the debug overlay, 1 gives asphalt and 2
                        // gives gravel. Any other value leaves the splat colour clear and the
                        // display pixel transparent.
                        switch (GenerationRules.Instance.SplatMap3Data[x, y])
                        {
                            case 0:
                                drawDebugOverlayData(x, y);
                                break;
                            case 1:
                                c = GenerationRules.Instance.ASPHALTGROUND;
                                GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0f, 0f, 0f, 1.0f));
                                break;
                            case 2:
                                c = GenerationRules.Instance.GRAVELGROUND;
                                GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0.5f, 0.5f, 0.5f, 1.0f));
                                break;
                            default:
                                GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.0f));
                                break;
                        }

                        GenerationRules.Instance.SplatMap3.SetPixel(x, y, c);

                        // Cells where both the socket height and the cell height are at or below
                        // water level are shown blue in the display texture, over any road colour.
                        if (GenerationRules.Instance.TryGetSocketByWorldPos(x, y, out Socket socket))
                        {
                            if (socket.Height <= GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel &&
                                GenerationRules.Instance.HeightData[x, y] <= GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel)
                                GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0.0f, 0f, 1f, 1.0f));

                        }

                        current++;

                        if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                        {
                            msDisplayTimer.ResetAndRestart();
                            Instance.SetMessage(string.Format("Exporting Generated Data\nWriting Roadmap to SplatMap3 {0}%", ((int)((float)current / (float)maxCount * 100)).ToString()), true);
                            if (!GameManager.IsDedicatedServer)
                            {
                                yield return null;
                            }
                        }
                    }
                }
                SetMessage(string.Format("Exporting Generated Data\nWriting SplatMap3 to file"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }

                GenerationRules.Instance.SplatMap3.Apply();
                GenerationRules.Instance.SplatMap3DisplayTex.Apply();
                GenerationRules.Instance.TerrainMap.Apply();

                // With SplatMap3AsTGA set, the map is saved as splat3.tga; otherwise it is saved
                // as splat3.png.
                if (GenerationRules.Instance.SplatMap3AsTGA)
                {
                    GenerationRules.Instance.SplatMap3.EncodeToPNG();
                    global::Utils.SaveTextureAsTGA(GenerationRules.Instance.SplatMap3, worldpath + "/splat3.tga");
                }
                else
                {
                    File.WriteAllBytes(worldpath + "/splat3.png", GenerationRules.Instance.SplatMap3.EncodeToPNG());
                }
            }
            else
            {
                // Without roads, the display texture is cleared to transparent instead.
                for (int x = 0; x < GenerationRules.Instance.WorldSize; x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.WorldSize; y++)
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.0f));
                    }
                }
                GenerationRules.Instance.SplatMap3DisplayTex.Apply();
            }

            // Heightmap and water output run only with OutputTerrain. WaterSources is rebuilt only
            // here, so without this flag the saved water_info.xml lists whatever WaterSources
            // already held.
            if (GenerationRules.Instance.OutputTerrain)
            {
                SetMessage(string.Format("Exporting Generated Data\nWriting Heightmap to file"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }
                float[] heightDataCopy = new float[GenerationRules.Instance.HeightData.GetLength(0) * GenerationRules.Instance.HeightData.GetLength(1)];
                int maxCount = (GenerationRules.Instance.HeightData.GetLength(0) * GenerationRules.Instance.HeightData.GetLength(1));
                int current = 1;

                for (int x = 0; x < GenerationRules.Instance.HeightData.GetLength(0); x++)
                {
                    for (int y = 0; y < GenerationRules.Instance.HeightData.GetLength(1); y++)
                    {
                        if (GenerationRules.Instance.ExportRawHeightmap)
                        {
                            // Raw heights are laid out row-major with x fastest. On an 8192 world,
                            // cell (3, 2) lands at 3 + 2 × 8192 = 16387.
                            heightDataCopy[x + (y * GenerationRules.Instance.HeightData.GetLength(0))] = GenerationRules.Instance.HeightData[x, y];
                        }

                        if (GenerationRules.Instance.ExportPNGHeightmap)
                        {
                            // PNG heights are scaled by 1/255 into a grey value, so a height of
                            // 128 becomes about 0.502.
                            float v = GenerationRules.Instance.HeightData[x, y] / 255f;
                            GenerationRules.Instance.TerrainMap.SetPixel(x, y, new Color(v, v, v, 1.0f));
                        }

                        current++;

                        if (msDisplayTimer.ElapsedMilliseconds >= 2000)
                        {
                            msDisplayTimer.ResetAndRestart();
                            Instance.SetMessage(string.Format("Exporting Generated Data\nWriting Heightmap to file {0}%", ((int)((float)current / (float)maxCount * 100)).ToString()), true);
                            if (!GameManager.IsDedicatedServer)
                            {
                                yield return null;
                            }
                        }
                    }
                }

                SetMessage(string.Format("Exporting Generated Data\nWriting Water to file"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }

                {
                    Texture2D socketMap = new Texture2D(GenerationRules.Instance.Sockets.GetLength(0), GenerationRules.Instance.Sockets.GetLength(1));
                    // Water sources are recomputed from the final heights. A socket becomes a
                    // source when any of its 64 cells is at or below water level + 2, a looser
                    // test than the one in InitializeSocketData, and it is also flagged Water.
                    GenerationRules.Instance.WaterSources.Clear();
                    bool waterTest = false;
                    for (int x = 0; x < GenerationRules.Instance.Sockets.GetLength(0); x++)
                    {
                        for (int y = 0; y < GenerationRules.Instance.Sockets.GetLength(1); y++)
                        {
                            waterTest = false;

                            socketMap.SetPixel(x, y, new Color(GenerationRules.Instance.Sockets[x, y].Height / 255f, GenerationRules.Instance.Sockets[x, y].Height / 255f, GenerationRules.Instance.Sockets[x, y].Height / 255f, 1f));
                            for (int i = 0; i < 8; i++)
                            {
                                for (int j = 0; j < 8; j++)
                                {
                                    int wx = x * 8 + i;
                                    int wy = y * 8 + j;
                                    if (Mathf.FloorToInt(GenerationRules.Instance.HeightData[wx, wy]) <= GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel + 2)
                                    {
                                        waterTest = true;
                                        break;
                                    }
                                }
                                if (waterTest == true)
                                    break;
                            }
                            if (waterTest)
                            {

                                WaterInfo waterInfo = new WaterInfo();
                                // Positions shift by half the world size so that the world centre
                                // is 0: a socket centre at x = 100 on an 8192 world becomes -3996.
                                // The bounds extend 8 cells past the socket area on every side.
                                waterInfo.pos = new Vector3i(GenerationRules.Instance.Sockets[x, y].Area.center.x - (GenerationRules.Instance.WorldSize / 2), GenerationRules.Instance.RuleInstance.CurrentTerrainGenerator.WaterLevel, GenerationRules.Instance.Sockets[x, y].Area.center.y - (GenerationRules.Instance.WorldSize / 2));
                                waterInfo.minX = GenerationRules.Instance.Sockets[x, y].Area.min.x - 8 - (GenerationRules.Instance.WorldSize / 2);
                                waterInfo.minZ = GenerationRules.Instance.Sockets[x, y].Area.min.y - 8 - (GenerationRules.Instance.WorldSize / 2);
                                waterInfo.maxX = GenerationRules.Instance.Sockets[x, y].Area.max.x + 8 - (GenerationRules.Instance.WorldSize / 2);
                                waterInfo.maxZ = GenerationRules.Instance.Sockets[x, y].Area.max.y + 8 - (GenerationRules.Instance.WorldSize / 2);
                                GenerationRules.Instance.WaterSources.Add(waterInfo);
                                GenerationRules.Instance.Sockets[x, y].AddFlag(Socket.TypeFlags.Water);
                            }
                        }
                    }
                    socketMap.Apply();
                    GenerationRules.Instance.TerrainMap.Apply();
                    // Old heightmap files are removed first, so only the formats chosen now
                    // remain.
                    if (File.Exists(worldpath + "/SocketDataTex.png"))
                        File.Delete(worldpath + "/SocketDataTex.png");
                    if (File.Exists(worldpath + "/dtm.png"))
                        File.Delete(worldpath + "/dtm.png");
                    if (File.Exists(worldpath + "/dtm.raw"))
                        File.Delete(worldpath + "/dtm.raw");
                    if (File.Exists(worldpath + "/dtm.tga"))
                        File.Delete(worldpath + "/dtm.tga");
                    if (File.Exists(worldpath + "/dtm_partial.tga"))
                        File.Delete(worldpath + "/dtm_partial.tga");
                    if (GenerationRules.Instance.ExportPNGHeightmap)
                    {
                        File.WriteAllBytes(worldpath + "/dtm.png", GenerationRules.Instance.TerrainMap.EncodeToPNG());
                    }
                    if (GenerationRules.Instance.ExportRawHeightmap)
                    {
                        global::Utils.SaveHeightMapRAW(worldpath + "/dtm.raw", heightDataCopy, 65535);
                    }
                }
            }
            // POIs are saved by the prefab decorator, which holds the lots registered in
            // GenerateWorld.
            if (GenerationRules.Instance.GeneratePOIs)
            {
                SetMessage(string.Format("Exporting Generated Data\nWriting POIs to file"), true);
                if (!GameManager.IsDedicatedServer)
                {
                    yield return null;
                }
                GenerationRules.Instance.PrefabDecorator.Save(worldpath);
            }

            // Water sources and spawns are written on every run, as empty lists when none exist.
            SetMessage(string.Format("Exporting Generated Data\nWriting WaterSources to file"), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }
            saveWaterSources(worldpath);

            SetMessage(string.Format("Exporting Generated Data\nWriting PlayerSpawns to file"), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }

            savePlayerSpawns(worldpath);


            SetMessage(string.Format("Exporting Generated Data\nWriting TTW to file"), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }
            GameUtils.CreateRWGCountMainTTWFile(worldpath, EnumChunkProviderId.ChunkDataDriven);

            SetMessage(string.Format("Exporting Generated Data\nWriting MapInfo to file"), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }

            // MapInfo gives the heightmap size as 8192,8192 for an 8192 world, and also lists the
            // allowed modes and the current game version.
            DynamicProperties dp = new DynamicProperties();
            dp.Values["Scale"] = "1";
            dp.Values["HeightMapSize"] = string.Format("{0},{0}", GenerationRules.Instance.WorldSize);
            dp.Values["Modes"] = "Survival,SurvivalSP,SurvivalMP,Creative";
            dp.Values["FixedWaterLevel"] = "false";
            dp.Values["RandomGeneratedWorld"] = "true";
            dp.Values["GameVersion"] = Constants.cVersionInformation.ToSerializableString();
            dp.Save("MapInfo", worldpath, "map_info");

            sw.Stop();
            totalTime.Stop();
            SetMessage(string.Format("Data export took {0} minutes {1} seconds", sw.Elapsed.Minutes, sw.Elapsed.Seconds), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForSeconds(2);
            }
            SetMessage(string.Format("Generating county '{0}' took {1} minutes, {2} seconds", GenerationRules.Instance.WorldName, (int)totalTime.Elapsed.TotalMinutes, totalTime.Elapsed.Seconds), true);
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForSeconds(2);
            }
            // Summary file with the world name, the seed string and the timings.
            StreamWriter writer = File.CreateText(worldpath + "/GenerationInfo.txt");
            writer.WriteLine(string.Format("World Name: {0}", GenerationRules.Instance.WorldName));
            writer.WriteLine(string.Format("Original Seed: {0}", GenerationRules.Instance.OriginalSeedString));
            writer.WriteLine(string.Format("Data Export Time: {0} minutes {1} seconds", sw.Elapsed.Minutes, sw.Elapsed.Seconds));
            writer.WriteLine(string.Format("Total Generation Time: {0} minutes {1} seconds", (int)totalTime.Elapsed.TotalMinutes, totalTime.Elapsed.Seconds));
            writer.Flush();
            writer.Close();

            SetMessage("Generation Finished", true);

            if (!GameManager.IsDedicatedServer)
            {
                yield return null;
            }

            if (!GameManager.IsDedicatedServer)
            {
                XUiC_ProgressWindow.Close(LocalPlayerUI.primaryUI);
            }
            // Cleanup runs before the preview is generated, so paths and lots are already null by
            // then.
            Cleanup();
            // An open preview window regenerates its preview and Instance is kept; otherwise
            // Instance is dropped and the map is flagged ready to load.
            if (XUiC_WorldGenerationPreview.Instance != null && XUiC_WorldGenerationPreview.Instance.IsOpen)
            {
                XUiC_WorldGenerationPreview.Instance.GeneratePreview();
            }
            else
            {
                Instance = null;
                IsMapReadyToLoad = true;
            }
        }

        /// <summary>
        /// Paints one display-texture pixel for a cell without road data. The pixel is cleared
        /// first. Each enabled overlay may then repaint it, in this order: hub, zone, population
        /// density, road debug, lot. A later overlay wins where several apply, so with both road
        /// debug and lot overlays on, a lot cell ends up red.
        /// </summary>
        private void drawDebugOverlayData(int x, int y, Socket thisSocket = null)
        {
            GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.0f));
            // Uses the supplied socket when one is given and otherwise looks one up; cells outside
            // any socket stay clear.
            if (thisSocket != null || GenerationRules.Instance.TryGetSocketByWorldPos(x, y, out thisSocket, false))
            {
                if (GenerationRules.Instance.DrawHubOverlay)
                {
                    if (thisSocket.HasFlag(Socket.TypeFlags.Hub))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.cyan);
                    }
                }
                if (GenerationRules.Instance.DrawZoneOverlay)
                {
                    if (thisSocket.HasFlag(Socket.TypeFlags.Residential))
                    {
                        if (thisSocket.HasFlag(Socket.TypeFlags.New))
                        {
                            GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.green);

                        }
                        else
                        {
                            GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.green * Color.grey);

                        }
                    }
                    else if (thisSocket.HasFlag(Socket.TypeFlags.Industrial))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.yellow + Color.red);
                    }
                    else if (thisSocket.HasFlag(Socket.TypeFlags.Commercial))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.cyan);
                    }
                    else if (thisSocket.HasFlag(Socket.TypeFlags.Downtown))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.grey);
                    }
                }
                if (GenerationRules.Instance.DrawPopulationDensity)
                {
                    // The grey level is the mean of smoothness and density, summed as ints, so 191
                    // and 255 give 223.
                    byte popDen = (byte)((thisSocket.Smoothness + thisSocket.PopulationDensity) / 2);
                    GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, new Color32(popDen, popDen, popDen, 255));
                }
                if (GenerationRules.Instance.DrawRoadDebugOverlay)
                {
                    if (thisSocket.HasFlag(Socket.TypeFlags.Road))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.white);
                    }
                    else if (thisSocket.HasFlag(Socket.TypeFlags.Roadside))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.yellow);
                    }
                    if (thisSocket.HasFlag(Socket.TypeFlags.Lot))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.green);
                    }
                }
                if (GenerationRules.Instance.DrawLotOverlay)
                {
                    if (thisSocket.HasFlag(Socket.TypeFlags.Lot))
                    {
                        GenerationRules.Instance.SplatMap3DisplayTex.SetPixel(x, y, Color.red);
                    }
                }
            }
        }

        /// <summary>
        /// Writes spawnpoints.xml with one element per spawn. Positions are shifted by half the
        /// world size so that the world centre is 0, so x = 5000 on an 8192 world becomes 904.
        /// Numbers use invariant culture, and the rotation is written as the Y angle.
        /// </summary>
        private void savePlayerSpawns(string _worldpath)
        {
            using (StreamWriter writer = new StreamWriter(_worldpath + "/spawnpoints.xml"))
            {
                writer.WriteLine("<spawnpoints>");
                if (GenerationRules.Instance.PlayerSpawns != null)
                {
                    for (int i = 0; i < GenerationRules.Instance.PlayerSpawns.Count; i++)
                    {
                        PlayerSpawn spawn = GenerationRules.Instance.PlayerSpawns[i];
                        writer.WriteLine(string.Format(@"    <spawnpoint position=""{0},{1},{2}"" rotation=""0,{3},0""/>",
                            (spawn.Position.x - GenerationRules.Instance.WorldSize / 2.0f).ToCultureInvariantString(),
                            spawn.Position.y.ToCultureInvariantString(), (spawn.Position.z - GenerationRules.Instance.WorldSize / 2.0f).ToCultureInvariantString(),
                            spawn.Rotation));
                    }
                }
                writer.WriteLine("</spawnpoints>");
            }
        }
        /// <summary>
        /// Writes water_info.xml; each bound attribute is left out when its value is exactly 0.
        /// </summary>
        private void saveWaterSources(string _worldpath)
        {
            using (StreamWriter writer = new StreamWriter(_worldpath + "/water_info.xml"))
            {
                writer.WriteLine("<WaterSources>");
                if (GenerationRules.Instance.WaterSources != null)
                {
                    for (int i = 0; i < GenerationRules.Instance.WaterSources.Count; i++)
                    {
                        WaterInfo water = GenerationRules.Instance.WaterSources[i];
                        string currentLine = @"    <Water pos=""" + water.pos.x + ", " + water.pos.y + ", " + water.pos.z + @"""";

                        if (water.minX != 0) { currentLine = currentLine + @" minx=""" + water.minX + @""""; }
                        if (water.maxX != 0) { currentLine = currentLine + @" maxx=""" + water.maxX + @""""; }
                        if (water.minZ != 0) { currentLine = currentLine + @" minz=""" + water.minZ + @""""; }
                        if (water.maxZ != 0) { currentLine = currentLine + @" maxz=""" + water.maxZ + @""""; }

                        currentLine = currentLine + @"/>";
                        writer.WriteLine(currentLine);
                    }
                }
                writer.WriteLine("</WaterSources>");
            }
        }


        /// <summary>
        /// Polled entry that starts the export once onFinish has set isFinished, which happens only
        /// when automatic export is off. Clearing the flag first makes the export start once per
        /// finish.
        /// </summary>
        public static void Update()
        {
            if (isFinished)
            {
                isFinished = false;
                GameManager.Instance.StartCoroutine(Instance.ExportGeneratedWorldData());
            }

        }

        /// <summary>
        /// Coroutine that sets up a run. It creates a new manager and rules from the seed string
        /// and size, loads the stamps, chooses a ruleset by size, sizes and seeds the generators,
        /// builds the stamp caches and then starts startThread. When the world-generation window is
        /// not open and a world with this name already has a main.ttw file, it stops early and
        /// marks that world ready to load.
        /// </summary>
        public static IEnumerator Generate(string _worldSeedString, int _worldSize = 8192, string _ruleset = "vanillaSmall", bool _autoExport = true, bool _useProgressShadow = false, bool _genHighways = true, bool _genHubs = true, bool _genWilderness = true)
        {
            IsMapReadyToLoad = false;
            Instance = new GenerationManager();
            GenerationRules.Instance = new GenerationRules(_worldSeedString, _worldSize);
            PrefabPreviewManager.ReadyToDisplay = false;

            Instance.SetMessage(string.Format("Generating county '{0}' using world seed '{1}'. World size ({2}x{2})", GenerationRules.Instance.WorldName, _worldSeedString.GetHashCode(), _worldSize));
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForSeconds(2);
            }

            Instance.SetMessage("Loading stamp cache\nPlease Wait");
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForSeconds(2);
            }
            LibNoise.StampManager.LoadStamps();

            PathAbstractions.AbstractedLocation findWorldLocation = PathAbstractions.GetLocation(PathAbstractions.WorldsSearchPaths, GenerationRules.Instance.WorldName);
            if (XUiC_WorldGenerationWindowGroup.Instance == null || !XUiC_WorldGenerationWindowGroup.Instance.IsOpen)
            {
                if (findWorldLocation.Type != PathAbstractions.EAbstractedLocationType.None
                    && File.Exists(findWorldLocation.Path + "/main.ttw"))
                {
                    Instance.SetMessage(string.Format("{0} already exists, loading world data.", GenerationRules.Instance.WorldName));
                    isFinished = false;
                    IsMapReadyToLoad = true;
                    GenerationRules.Instance.ExportDataAutomatically = false;
                    yield break;
                }
            }
            GenerationRules.Instance.ExportDataAutomatically = _autoExport;

            // The ruleset depends on size: small below 6000, medium from 6000 to 8999 and large
            // from 9000 up, so the default 8192 picks medium.
            string ruleset = "vanillaSmall";
            if (_worldSize >= 6000)
                ruleset = "vanillaMedium";
            if (_worldSize >= 9000)
                ruleset = "vanillaLarge";


            totalTime = new MicroStopwatch(true);

            // IsStarted is set only after the early-exit check, so a run that loads an existing
            // world never reports as generating.
            IsStarted = true;

            WorldGenerationRules.Instance.RulesetName = ruleset;
            Instance.SetMessage("Loading World Generation Ruleset: '" + ruleset + "'");
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForEndOfFrame();
            }

            WorldGenerationRules.Instance.CurrentTerrainGenerator.WorldSize = GenerationRules.Instance.WorldSize;
            WorldGenerationRules.Instance.CurrentBiomeGenerator.WorldSize = GenerationRules.Instance.WorldSize;
            WorldGenerationRules.Instance.CurrentTerrainGenerator.SetSeed(GenerationRules.Instance.Seed);
            WorldGenerationRules.Instance.CurrentBiomeGenerator.SetSeed(GenerationRules.Instance.Seed);
            // Each stamp cache is built as a nested coroutine before the thread is started.
            yield return WorldGenerationRules.Instance.CurrentTerrainGenerator.InitializeStampCache();
            yield return WorldGenerationRules.Instance.CurrentBiomeGenerator.InitializeStampCache();
            Instance.SetMessage("WorldGeneration: Starting Generation Thread");
            if (!GameManager.IsDedicatedServer)
            {
                yield return new UnityEngine.WaitForEndOfFrame();
            }
            // Starts startThread as a coroutine through ThreadManager.
            ThreadManager.StartCoroutine(startThread());
        }

        public static IEnumerator startThread()
        {
            // Waits a frame at a time while the biome generator reports CACHINGDATA, then starts
            // GenerateWorld on a thread named RWG with onFinish as its exit callback.
            while (WorldGenerationRules.Instance.CurrentBiomeGenerator.CACHINGDATA)
            {
                Instance.SetMessage("Wating for stamp caching to finish");
                yield return new UnityEngine.WaitForEndOfFrame();

            }
            worldGenerationThread = ThreadManager.StartThread("RWG", new ThreadManager.ThreadFunctionDelegate(Instance.GenerateWorld), System.Threading.ThreadPriority.Normal, null, new ThreadManager.ExitCallbackThread(onFinish), false);
        }

        /// <summary>
        /// Blocks until the worker ends, then clears state and drops Instance; it does nothing when
        /// there is no manager or no worker. When it runs on the worker itself, as in
        /// GenerateWorld's error path, Instance is already null by the time onFinish runs, so
        /// nothing is exported.
        /// </summary>
        public static void Abort()
        {
            if (Instance != null && worldGenerationThread != null)
            {
                worldGenerationThread.WaitForEnd();
                Instance.Cleanup();
                Instance = null;
            }
        }

        /// <summary>
        /// Exit callback for the worker thread. With automatic export, it queues a main-thread task
        /// that starts ExportGeneratedWorldData through GameManager. Otherwise it sets isFinished
        /// for Update to act on. In both cases PrefabPreviewManager is marked ready.
        /// </summary>
        private static void onFinish(ThreadManager.ThreadInfo _threadInfo, Exception _exception)
        {
            if (Instance != null)
            {
                _threadInfo.WaitForEnd();
                if (GenerationRules.Instance.ExportDataAutomatically)
                {
                    ThreadManager.AddSingleTaskMainThread("silent_tmp", delegate (ThreadManager.TaskInfo _taskInfo)
                    {
                        isFinished = false;
                        GameManager.Instance.StartCoroutine(Instance.ExportGeneratedWorldData());
                    }, null);
                }
                else
                {
                    isFinished = true;
                }
                PrefabPreviewManager.ReadyToDisplay = true;
            }
        }
    }
}
