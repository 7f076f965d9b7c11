/*
 * Grid utilities for world generation over a 2D array of sockets: a weighted best-first pathfinder
 * that turns a start and end cell into a list of road cells, a height-bounded flood fill, in-place
 * terrain smoothing, placement of a prefab lot on a candidate socket, and two street generators
 * behind IRoadCreator. CreatePath drives FindPath, which keeps open nodes in the sorted list
 * MinHeap and links each PathNode to its parent, and then walks that chain while turning water
 * cells into bridges. FloodFill, PlaceRandomPOI and PopDensityRoadCreator read and write the
 * shared grid GenerationRules.Instance.Sockets rather than a passed array. RoadCreator expands an
 * L-system string taken from the hub rule and walks it like a turtle, setting Road flags on
 * sockets and emitting Path segments as it goes.
 */
namespace WorldGenerationEngine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using WorldGenerationEngine.Input;
	using WorldGenerationEngine.Utils;
	using System.Runtime.CompilerServices;

	public static class SocketUtils
	{

		#region PathFinding

		/// <summary>
		/// Returns the route from end back toward start, because it follows each PathNode's next
		/// link from the node FindPath returns. An empty list means there is no route or an
		/// endpoint is off the grid. The walk can stop early at a matching existing cell, so the
		/// last entry is not always start.
		/// </summary>
		public static List<Vector2i> CreatePath(
			Socket[,] socketArray, 
			Vector2i start, 
			Vector2i end,
			Socket.TypeFlags roadFlags)
		{
			var path = FindPath(socketArray, new Vector2(start.x,start.y), new Vector2(end.x, end.y), roadFlags);
			List<Vector2i> result = new List<Vector2i>();
			// Counts the cells added so far; the Highway stop below applies only once more than 10
			// cells are in the result.
			int minPathLength = 0;
			while (path != null)
			{
				result.Add(new Vector2i(path.position));
				minPathLength++;
				if (socketArray[(int)path.position.x, (int)path.position.y].HasFlag(Socket.TypeFlags.Water))
				{
					// This is a bridge
					socketArray[(int)path.position.x, (int)path.position.y].AddFlag(Socket.TypeFlags.Bridge);
					// After this the cell's road marking is Bridge alone, not roadFlags or Road.
					socketArray[(int)path.position.x, (int)path.position.y].RemoveFlag(roadFlags);
					socketArray[(int)path.position.x, (int)path.position.y].RemoveFlag(Socket.TypeFlags.Road);
				}
				path = path.next;

				// For Country routes, reaching a Water or Country cell whose ParentSocket is null
				// ends the walk: that cell becomes the last entry and the rest of the chain toward
				// start is dropped.
				if (path != null && roadFlags == Socket.TypeFlags.Country && (
					socketArray[(int)path.position.x, (int)path.position.y].HasFlag(Socket.TypeFlags.Water) ||
					socketArray[(int)path.position.x, (int)path.position.y].HasFlag(Socket.TypeFlags.Country))) {
					if (socketArray[(int)path.position.x, (int)path.position.y].ParentSocket == null) {
						result.Add (new Vector2i (path.position));
						break;
					}
				}
				// After more than 10 cells, a Highway cell with a null ParentSocket likewise ends
				// the list there.
				if(minPathLength > 10 && path != null && socketArray[(int)path.position.x, (int)path.position.y].ParentSocket == null)
					if (socketArray[(int)path.position.x, (int)path.position.y].HasFlag(Socket.TypeFlags.Highway)) {
						result.Add(new Vector2i(path.position));
						break;
					}
			}
			return result;
		}
		#endregion

		/// <summary>
		/// Performs a flood fill on the specified position and returns a list of the affected sockets
		/// </summary>
		/// <param name="start">Start position</param>
		/// <param name="maxDistance">Max distance from the starting position that a socket is considered connected</param>
		/// <param name="validHeightDiff">Sockets are only connected if the height difference to the start socket is not above this value</param>
		public static List<Socket> FloodFill(Socket start, int maxDistance, int validHeightDiff = 6)
		{
			// connected is the result; queued is the breadth-first frontier with its head at index
			// 0; visited holds cells dropped for distance so they are never measured again. All
			// three are lists, so each Contains call scans linearly.
			List<Socket> connected = new List<Socket>();
			List<Socket> queued = new List<Socket>();
			List<Socket> visited = new List<Socket>();

			queued.Add(start);
			connected.Add(start);
			while (queued.Count > 0)
			{
				// Neighbors
				for (int i = 0; i < neighborsFourWay.Count; i++)
				{
					// Neighbors come from GenerationRules.Instance.Sockets, not from a parameter,
					// so start must belong to that grid.
					Vector2i pos = new Vector2i(queued[0].IndexX, queued[0].IndexY) + new Vector2i(neighborsFourWay[i].Point);

					// Check if we see this neighbor for the first time and it is not a hub
					if (pos.x >= 0 && pos.x < GenerationRules.Instance.Sockets.GetLength(0) &&
						pos.y >= 0 && pos.y < GenerationRules.Instance.Sockets.GetLength(1) &&
						!visited.Contains(GenerationRules.Instance.Sockets[pos.x, pos.y]) &&
						!connected.Contains(GenerationRules.Instance.Sockets[pos.x, pos.y]) &&
						!queued.Contains(GenerationRules.Instance.Sockets[pos.x, pos.y]) &&
						!GenerationRules.Instance.Sockets[pos.x, pos.y].HasFlag(Socket.TypeFlags.Hub))
					{
						// Check if this neighbor is too far away from the start to be valid, don't look at it anymore if this is the case
						if (XUtils.DistanceSqr(start.Index, pos) > (maxDistance * maxDistance))
						{
							// Distance is measured from start, not from the cell being expanded:
							// with maxDistance 3, offset (3,1) has squared distance 10 > 9 and is
							// dropped even though it borders a connected cell.
							visited.Add(GenerationRules.Instance.Sockets[pos.x, pos.y]);
							continue;
						}

						// Check if the neighbor _can_ be connected. A Socket can't be connected if:
						// - it is on the other side of a mountain
						if (Mathf.Abs(connected[0].Height - GenerationRules.Instance.Sockets[pos.x, pos.y].Height) > validHeightDiff) continue;

						// Otherwise, this Socket just counts as connected
						connected.Add(GenerationRules.Instance.Sockets[pos.x, pos.y]);
						// connected[0] is always start, so heights are compared with start and not
						// with the cell they were reached from. A cell failing the height test is
						// not put in visited, so it is tested again each time another neighbor
						// reaches it.
						queued.Add(GenerationRules.Instance.Sockets[pos.x, pos.y]);
					}
				}

				// Remove the first thing and do it all over again :)
				queued.RemoveAt(0);
			}

			// Start is always the first entry, even when it is a Hub cell or no neighbor
			// qualifies.
			return connected;
		}


		#region Private Methods

		#region Path Finding
		/// <summary>
		/// One grid step offset; Cost is its squared length, so (0,1) gives 1 and (1,1) gives 2.
		/// </summary>
		public class Surr
		{
			public Vector2 Point;
			public int Cost;
			public Surr(int x, int y)
			{
				Point = new Vector2(x, y);
				Cost = x * x + y * y;
			}
		}

		/// <summary>
		/// Indexed by the rotation values 0 to 3 that PlaceRandomPOI and getRotationToRoad use: 0
		/// is +y, 1 is +x, 2 is -y, 3 is -x.
		/// </summary>
		private static Vector2i[] socketNeighbors = new Vector2i[]
		{
			new Vector2i( 0, 1),
			new Vector2i( 1, 0),
			new Vector2i( 0,-1),
			new Vector2i(-1, 0)
		};

		/// <summary>
		/// The eight step offsets FindPath expands each node with.
		/// </summary>
		static List<Surr> normalNeighbors = new List<Surr>()
		{
			new Surr(-1, 1), new Surr(0, 1), new Surr(1, 1),
			new Surr(-1, 0), new Surr(1, 0),
			new Surr(-1, -1), new Surr(0, -1), new Surr(1, -1),

		};

		public static List<Surr> neighbors = new List<Surr>()
		{
			new Surr(-1, 1), new Surr(0, 1), new Surr(1, 1),
			new Surr(-1, 0), new Surr(1, 0),
			new Surr(-1, -1), new Surr(0, -1), new Surr(1, -1),

		};

		/// <summary>
		/// Orthogonal offsets used by FloodFill, so the fill never spreads diagonally.
		/// </summary>
		public static List<Surr> neighborsFourWay = new List<Surr>()
		{
			new Surr(0, 1),
			new Surr(1, 0),
			new Surr(0, -1),
			new Surr(-1, 0),
		};

		/// <summary>
		/// The same four orthogonal offsets in a different order.
		/// </summary>
		public static List<Surr> neighborsWater = new List<Surr>()
		{
			new Surr(0, 1),
			new Surr(-1, 0), new Surr(1, 0),
			new Surr(0, -1),
		};



		/// <summary>
		/// next is the parent toward the start, so following next from the goal rebuilds the route;
		/// nextListElem only links nodes inside MinHeap and is separate from that chain.
		/// </summary>
		public class PathNode
		{
			public Vector2 position;
			/// <summary>
			/// Cost of entering this cell, including the distance term (hCost in FindPath).
			/// </summary>
			public int cost;
			/// <summary>
			/// Running total from start; MinHeap orders nodes by this value.
			/// </summary>
			public int pathCost;
			public PathNode next;
			public PathNode nextListElem; // used in the list only

			public PathNode(Vector2 position, int cost, int pathCost, PathNode next)
			{
				this.position = position;
				this.cost = cost;
				this.pathCost = pathCost;
				this.next = next;
			}
		}

		// This contains our nodes. Add them here and take the first elem
		public class MinHeap
		{
			/// <summary>
			/// Nodes are kept in a singly linked list sorted by ascending pathCost, so Add is
			/// linear in the list length and ExtractFirst is constant time.
			/// </summary>
			PathNode listHead;

			public bool HasNext()
			{
				return listHead != null;
			}

			/// <summary>
			/// Among equal pathCost values the newest node goes first, because both the head test
			/// and the scan stop at the first node whose cost is not lower.
			/// </summary>
			public void Add(PathNode item)
			{
				// For the first loop in the a* algorithm
				if (listHead == null)
				{
					listHead = item;
					return;
				}

				// A node no costlier than the head becomes the new head
				if (item.pathCost <= listHead.pathCost)
				{
					item.nextListElem = listHead;
					listHead = item;
					return;
				}

				// try to meet the base case by going down the list
				PathNode item1 = listHead;
				while (item1.nextListElem != null && item1.nextListElem.pathCost < item.pathCost)
				{
					item1 = item1.nextListElem;
				}

				// at this point we either are at th ebottom or we are directly before the elem we want to add the item after
				item.nextListElem = item1.nextListElem;
				item1.nextListElem = item;
			}

			/// <summary>
			/// Dereferences listHead, so callers must check HasNext first; on an empty list this
			/// throws NullReferenceException.
			/// </summary>
			public PathNode ExtractFirst()
			{
				PathNode ret = listHead;
				listHead = listHead.nextListElem;

				return ret;
			}
		}
		/// <summary>
		/// Returns the node on end, whose next chain leads back to start, or null when an endpoint
		/// is off the grid or the reachable cells run out.
		/// </summary>
		private static PathNode FindPath(
			Socket[,] socketArray, 
			Vector2 start, 
			Vector2 end, 
			Socket.TypeFlags roadFlags)
		{
			PathNode currentNode = new PathNode(start, 0, 0, null);

			MinHeap priorityQueue = new MinHeap();
			priorityQueue.Add(currentNode);

			Vector2i vStart = new Vector2i(start);
			Vector2i vEnd = new Vector2i(end);

			if (vStart.x < 0 || vStart.x >= socketArray.GetLength(0)) { Log.Error("Start Pos X out of range"); return null; }
			if (vStart.y < 0 || vStart.y >= socketArray.GetLength(1)) { Log.Error("Start Pos Y out of range"); return null; }
			if (vEnd.x < 0 || vEnd.x >= socketArray.GetLength(0)) { Log.Error("End Pos X out of range"); return null; }
			if (vEnd.y < 0 || vEnd.y >= socketArray.GetLength(1)) { Log.Error("End Pos Y out of range"); return null; }


			// A cell is closed when it is first queued, not when it is expanded, so the first node
			// to reach a cell fixes its parent and cost, and later cheaper approaches are ignored.
			bool[,] closed = new bool[socketArray.GetLength(0), socketArray.GetLength(1)];
			closed[vStart.x, vStart.y] = true;

			Vector2 norm = Vector2.zero;

			while (priorityQueue.HasNext())
			{
				currentNode = priorityQueue.ExtractFirst();
				Vector2i currIndex = new Vector2i((int)currentNode.position.x, (int)currentNode.position.y);
				// check the exit condition
				if (currIndex == vEnd)
				{
					// When start equals end, the first node taken out matches here, so the
					// distance ratio below never divides by a zero start-to-end distance.
					return currentNode;
				}

				if (currIndex.x < 0 || currIndex.x >= closed.GetLength(0) || currIndex.y < 0 || currIndex.y >= closed.GetLength(1)) { continue; }
				Socket currSock = socketArray[currIndex.x, currIndex.y];

				for (int j = 0; j < normalNeighbors.Count; j++)
				{
					Surr step = normalNeighbors[j];
					// try looking at all of the 8 possible neighbor tiles
					Vector2 c_pos = currentNode.position + step.Point;
					Vector2i c_posi = new Vector2i(c_pos);
					if (c_posi.x < 0 || c_posi.x >= closed.GetLength(0) || c_posi.y < 0 || c_posi.y >= closed.GetLength(1)) { continue; }
					Socket neighbor = socketArray[c_posi.x, c_posi.y];

					if (neighbor.HasFlag(Socket.TypeFlags.Hub) &&
						roadFlags == Socket.TypeFlags.Country) continue;

					// Lot cells are closed outright, so no route passes through a placed lot.
					if (neighbor.HasFlag(Socket.TypeFlags.Lot))
					{
						closed[c_posi.x, c_posi.y] = true;
						continue;
					}

					// construct a new PathNode with the position of our current neighbor and add it to the queue

					int cost = (int)((1f - neighbor.Smoothness / 255f) * 4000f);  // ~ [0 - 4000]
					cost += (int)((1f - neighbor.PopulationDensity / 255f) * 4000f);   // ~ [0 - 4000]
					// Smoothness and PopulationDensity each map 0..255 to 4000..0, and the two are
					// averaged: Smoothness 255 with PopulationDensity 0 gives (0 + 4000) / 2 =
					// 2000.
					cost /= 2;
					float h = currSock.Height;
					float nh = neighbor.Height;
					float deltaH = Mathf.Abs(h - nh);
					// Each unit of height change costs 1000 for highways and 300 otherwise, so a
					// rise of 2 adds 2000 or 600.
					cost += (int)(deltaH * (roadFlags == Socket.TypeFlags.Highway ? 1000 : 300));

					if (roadFlags == Socket.TypeFlags.Highway &&
						neighbor.HasFlag(Socket.TypeFlags.Water))
					{
						// For highways, water replaces the terrain and slope cost with a flat
						// 4000; the direction, existing-road and border terms below still apply.
						cost = 4000;
					}

					// Steps with a height change of 4 or more are skipped without closing the
					// cell, so the cell can still be reached from a gentler side.
					if (deltaH >= 4) continue;

					// We are this old enough to encounter a straight road now, so look at our parent and compare the direction
					// so that we dont get weird curvy roads
					if (currentNode.next != null)
					{
						// norm is the arrival direction, from parent to current cell; a step in
						// any other direction pays 1000 extra, and norm also drives the water turn
						// rule below.
						norm = (currentNode.position - currentNode.next.position).normalized;
						if (norm != step.Point) cost += 1000;
					}
					else
					{
						norm = Vector2.zero;
					}
					if(roadFlags != Socket.TypeFlags.Country && 
						neighbor.HasFlag(Socket.TypeFlags.Road) &&
						neighbor.ParentSocket == null)
					{
						// For any road type but Country, an existing Road cell with a null
						// ParentSocket costs nothing before the border term, so routes are drawn
						// onto existing roads.
						cost = 0;
					}
					GetMapBorderNodeCost(socketArray, ref c_posi, ref cost);

					if (step.Point != Vector2.zero)
					{
						// Disable entering water diagonal
						// Disable going from water diagonal to non-water
						if (neighbor.HasFlag(Socket.TypeFlags.Water) ||
							(currSock.HasFlag(Socket.TypeFlags.Water) && !neighbor.HasFlag(Socket.TypeFlags.Water)))
						{
							// Diagonal moves into water, or from water onto land, are refused.
							// Closing the cell here blocks it for the rest of the search, even
							// from directions that would be allowed.
							if (step.Point.x != 0 && step.Point.y != 0)
							{
								closed[c_posi.x, c_posi.y] = true;
								continue;
							}

							// Straight moves in these cases must keep the arrival direction, so a
							// route cannot turn into, across or out of water; a refused cell is
							// closed the same way.
							if (norm != Vector2.zero && norm != step.Point)
							{
								closed[c_posi.x, c_posi.y] = true;
								continue;
							}
						}
					}

					// Fine we want to look at this neighbor
					if (!closed[c_posi.x, c_posi.y])
					{
						closed[c_posi.x, c_posi.y] = true;
						// terrain cost plus the relative distance to the end
						int hCost = cost + (int)((((c_pos - end).sqrMagnitude)/(start - end).sqrMagnitude)* 2000);
						// The distance term is summed into pathCost at every step rather than kept
						// as a separate estimate.
						int realCost = currentNode.pathCost + hCost;
						var newNode = new PathNode(c_pos, hCost, realCost, currentNode);
						priorityQueue.Add(newNode);
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Adds up to 200 per axis for cells within one eighth of the width GetLength(0) of an
		/// edge, and that width sets the band for both axes. The cost rises linearly toward the
		/// edge, and a corner cell pays on both axes. With width 512 the radius is 64 and the far
		/// band starts after 448: x 0 adds 200, x 32 adds 100, x 480 adds 100.
		/// </summary>
		private static void GetMapBorderNodeCost(Socket[,] socketArray, ref Vector2i neighborPosition, ref int nodeCost)
		{
			int radius = socketArray.GetLength(0) / 8;
			if (neighborPosition.x < radius)
				nodeCost += (int)(200 * (1f - (float)(neighborPosition.x) / (float)radius));
			if (neighborPosition.y < radius)
				nodeCost += (int)(200 * (1f - (float)(neighborPosition.y) / (float)radius));
			int radiusRev = socketArray.GetLength(0) - radius;
			if (neighborPosition.x > radiusRev)
				nodeCost += (int)(200 * ((float)(neighborPosition.x - radiusRev) / (float)(radius)));
			if (neighborPosition.y > radiusRev)
				nodeCost += (int)(200 * ((float)(neighborPosition.y - radiusRev) / (float)(radius)));
		}

        #endregion


		/// <summary>
		/// Smoothes the terrain finishing the work the simulation started 
		/// </summary>
		/// <param name="Sockets">List of all sockets in the scene</param>
		public static void SmoothTerrain(Socket[,] Sockets, int Passes = 5)
		{
			// Each pass sets every cell to the average of its own height and the mean of its
			// in-grid neighbors: a cell at 10 whose neighbors average 20 becomes 15. Updates are
			// made in place in x-then-y order, so later cells in a pass already see neighbors
			// changed earlier in it. Passes of zero or less leave the grid unchanged.
			int Width = Sockets.GetLength(0);
			int Height = Sockets.GetLength(1);

			while (Passes > 0)
			{
				Passes--;
				for (int x = 0; x < Width; x++)
				{
					for (int y = 0; y < Height; y++)
					{
						// weights counts only neighbors inside the grid, so a corner averages 3
						// cells and an edge cell 5.
						int weights = 0;
						float val = 0f;
						if (x - 1 >= 0)
						{
							val += Sockets[x - 1, y].Height;
							weights++;
							if (y - 1 >= 0)
							{
								val += Sockets[x - 1, y - 1].Height;
								weights++;
							}
							if (y + 1 < Height)
							{
								val += Sockets[x - 1, y + 1].Height;
								weights++;
							}
						}
						if (x + 1 < Width)
						{
							val += Sockets[x + 1, y].Height;
							weights++;
							if (y - 1 >= 0)
							{
								val += Sockets[x + 1, y - 1].Height;
								weights++;
							}
							if (y + 1 < Height)
							{
								val += Sockets[x + 1, y + 1].Height;
								weights++;
							}
						}
						if (y - 1 >= 0)
						{
							val += Sockets[x, y - 1].Height;
							weights++;
						}
						if (y + 1 < Height)
						{
							val += Sockets[x, y + 1].Height;
							weights++;
						}
						Sockets[x, y].Height = (Sockets[x, y].Height + (val / weights)) * 0.5f;
					}
				}
			}
		}


		/// <summary>
		/// Places a random poi onto the map
		/// </summary>
		/// <param name="lotPlaceCandidate">Candidate Socket where the POI should be placed</param>
		/// <param name="prefabSpawnRule">Prefab specific definition how the random prefab should be selected</param>
		/// <param name="_seed">Seed</param>
		/// <param name="_desiredHeight">If >= 0, POI will be placed on this height</param>
		public static Lot PlaceRandomPOI(Socket lotPlaceCandidate, int _seed, PrefabSpawnRule prefabSpawnRule = null, int rotationToRoad = -1, string _townshipType = "", string _zoningType = "", bool _isWilderness = false, float _desiredHeight = float.MinValue)
		{
			// The wilderness choice goes cell rule, then wilderness rule; if either is null it
			// logs and keeps the prefabSpawnRule argument.
			if (_isWilderness)
			{
				var cell = WorldGenerationRules.Instance.CurrentRuleset.GetRandomCellRule(new Vector2i(lotPlaceCandidate.Area.center), GenerationRules.Instance.Seed);

				if(cell != null)
                {
					var wilderness = cell.GetRandomWildernessRule(lotPlaceCandidate.Area.center, GenerationRules.Instance.Seed);

					if(wilderness != null)
                    {
						prefabSpawnRule = wilderness.GetRandomPrefabSpawnRule(lotPlaceCandidate.Area.center, GenerationRules.Instance.Seed);
					}
					else
                    {
						Log.Out("Wilderness Rule Is Null");
                    }
				}
				else
                {
					Log.Out("Cell Rule Is Null");
                }
			}
			else
			{
				// Non-wilderness lots always replace the argument with a cell, hub, then prefab
				// rule pick. Rule choice uses the generation seed, while the prefab pick below
				// uses _seed.
				prefabSpawnRule = WorldGenerationRules.Instance.CurrentRuleset.GetRandomCellRule(new Vector2i(lotPlaceCandidate.Area.center), GenerationRules.Instance.Seed).GetRandomHubRule(lotPlaceCandidate.Area.center, GenerationRules.Instance.Seed).GetRandomPrefabSpawnRule(lotPlaceCandidate.Area.center, GenerationRules.Instance.Seed);
			}


			// float.MinValue means no height was requested, so the candidate's current height is
			// used. This is read before getRotationToRoad, which may copy a road's height onto the
			// candidate; that copy does not change _desiredHeight and is overwritten once
			// placement succeeds.
			if (_desiredHeight == float.MinValue)
				_desiredHeight = lotPlaceCandidate.Height;
			var prefabInfo = prefabSpawnRule?.GetRandomPrefab(lotPlaceCandidate.Area.center, _seed, _townshipType, _zoningType, lotPlaceCandidate.Biome == 255 ? "" :BiomeDefinition.BiomeNames[lotPlaceCandidate.Biome], Vector2.zero, 255 - (int)(lotPlaceCandidate.Height + 1), GenerationManager.Instance.wildernessPOIs);
			// A missing rule or prefab, or an empty name, ends placement with null before any
			// socket is changed.
			if (prefabInfo == null || prefabInfo.Name == "" || prefabInfo.Name == null)
			{
				return null;
			}
			var fullPrefabInfo = GenerationRules.Instance.PrefabDecorator.GetPrefab(prefabInfo.Name, false, false, true);

			// rotationRoad indexes socketNeighbors, so it must be 0 to 3; getRotationToRoad only
			// returns values in that range.
			int rotationRoad = rotationToRoad == -1 ? getRotationToRoad(lotPlaceCandidate) : rotationToRoad;

			// Only the upper bounds of the cell next to the candidate in the road direction are
			// checked here; each footprint cell is checked below.
			if (lotPlaceCandidate.IndexX + (socketNeighbors[rotationRoad].x) >= GenerationRules.Instance.Sockets.GetLength(0)) { return null; }
			if (lotPlaceCandidate.IndexY + (socketNeighbors[rotationRoad].y) >= GenerationRules.Instance.Sockets.GetLength(1)) { return null; }

			// Prefab rotation plus road rotation, wrapped to 0..3; odd values are quarter turns,
			// so the x and z sizes swap.
			var rotationValue = (byte)(((byte)fullPrefabInfo.rotationToFaceNorth + rotationRoad) % 4);
			var sizeX = rotationValue % 2 == 0 ? fullPrefabInfo.size.x : fullPrefabInfo.size.z;
			var sizeZ = rotationValue % 2 == 0 ? fullPrefabInfo.size.z : fullPrefabInfo.size.x;
			// +2 because of border sockets for alignment
			var sockSize = new Vector2i(Mathf.CeilToInt((sizeX + 2) / 8f), Mathf.CeilToInt((sizeZ + 2) / 8f));
			// sockSize divides the rotated size plus two by 8 and rounds up, so a 30 by 14 prefab
			// takes 4 by 2 sockets. The footprint grows toward +x and +y from the candidate, but
			// rotation 0 shifts it down in y and rotation 1 down in x, so the candidate always
			// lies on the footprint edge facing its socketNeighbors direction. With IndexY 10 and
			// sockSize.y 2, rotation 0 covers rows 9 and 10.
			var sockPos = new Vector2i(lotPlaceCandidate.IndexX, lotPlaceCandidate.IndexY);
			if (rotationRoad == 0) {
				sockPos.y = sockPos.y - sockSize.y + 1;
			}
			else if (rotationRoad == 1) {
				sockPos.x = sockPos.x - sockSize.x + 1;
			}
			// The prefab's world corner inside the candidate area sits at the area's max y for
			// rotation 0, at its max x for rotation 1, and otherwise at its min corner, matching
			// the footprint shift.
			var spawnMinPos = new Vector2i(lotPlaceCandidate.Area.min.x, lotPlaceCandidate.Area.min.y);
			if (rotationRoad == 0)
			{
				spawnMinPos = new Vector2i(lotPlaceCandidate.Area.min.x, lotPlaceCandidate.Area.max.y - sizeZ);
			}
			else if (rotationRoad == 1)
			{
				spawnMinPos = new Vector2i(lotPlaceCandidate.Area.max.x - sizeX, lotPlaceCandidate.Area.min.y);
			}

			// Check if these sockets can be validaly transformed into lots
			bool success = true;
			Socket curr_socket = null;
			// Every footprint cell must exist, be free of Road, Water and Lot, and lie within 4
			// height units of the target. break leaves only the inner loop, but success stays
			// false, so the result is still null.
			for (int x = sockPos.x; x < sockPos.x + sockSize.x; x++)
			{
				for (int z = sockPos.y; z < sockPos.y + sockSize.y; z++)
				{
					if (!GenerationRules.Instance.TryGetSocketByGridPos(x, z, out curr_socket))
					{
						success = false;
						break;
					}
					if (curr_socket.HasFlag(Socket.TypeFlags.Road))
					{
						success = false;
						break;
					}
					if (curr_socket.HasFlag(Socket.TypeFlags.Water))
					{
						success = false;
						break;
					}
					if (curr_socket.HasFlag(Socket.TypeFlags.Lot))
					{
						success = false;
						break;
					}
					if (Mathf.Abs(curr_socket.Height - _desiredHeight) > 4)
					{
						success = false;
						break;
					}
				}
			}
			if (!success)
			{
				return null;
			}

			// Placement has passed every check; sockets are changed only from here on.
			lotPlaceCandidate.Height = _desiredHeight;

			// The position is shifted by half the world size into coordinates centered on the
			// world, and the prefab sits one unit plus yOffset above the rounded-up target height.
			// Rotation is passed as (4 - rotationValue) % 4, so 1 becomes 3.
			Lot lot = new Lot(new PrefabInstance(GenerationRules.Instance.PrefabDecorator.GetNextId(), prefabInfo.Name,
			new Vector3i(
			spawnMinPos.x - GenerationRules.Instance.WorldSize / 2, 
			Mathf.CeilToInt(_desiredHeight + 1 + fullPrefabInfo.yOffset), 
			spawnMinPos.y - GenerationRules.Instance.WorldSize / 2),
			(byte)((4 - rotationValue) % 4), fullPrefabInfo.prefab, 0));
			lot.SizeInSockets = sockSize;
			lot.SpawnSocketIndex = sockPos;
			lot.WorldSpawnCenter = lotPlaceCandidate.Area.center;
			// Marks the footprint checked above.
			for (int x = sockPos.x; x < sockPos.x + sockSize.x; x++)
			{
				for (int z = sockPos.y; z < sockPos.y + sockSize.y; z++)
				{
					GenerationRules.Instance.Sockets[x, z].AddFlag(Socket.TypeFlags.Lot);
					GenerationRules.Instance.Sockets[x, z].AddFlag(Socket.TypeFlags.UseSocketHeight);
					// Footprint cells take the same rounded-up height used for the prefab base
					// above.
					GenerationRules.Instance.Sockets[x, z].Height = Mathf.CeilToInt(_desiredHeight);
					GenerationRules.Instance.Sockets[x, z].Flatten();
					lot.UsedSockets.Add(GenerationRules.Instance.Sockets[x, z]);
				}
			}
			prefabInfo.SpawnedCount++;
			return lot;
		}

		/// <summary>
		/// Given a lot, checks whether there is a road nearby, and if there is, returns the (int) that describes 
		/// which rotation is needed to rotate the lot to face the road
		/// </summary>
		private static int getRotationToRoad(Socket lotPlaceCandidate)
		{
			// Looks at most two ParentSocket levels up for a Road cell and returns the
			// socketNeighbors index that points from the candidate toward it: larger x gives 3
			// (-x), smaller x gives 1 (+x), larger y gives 2 (-y), otherwise 0 (+y). x is compared
			// first, so diagonal offsets are resolved by x. Only a road at the first level also
			// copies its height onto the candidate; with no road found, 0 is returned.
			var roadResult = lotPlaceCandidate.ParentSocket;
			if (roadResult == null)
			{
				return 0;
			}
			if (roadResult.HasFlag(Socket.TypeFlags.Road))
			{
				// Socket is self-road, lot node is adjacent to it and road is found.
				lotPlaceCandidate.Height = roadResult.Height;
				if (lotPlaceCandidate.IndexX > roadResult.IndexX)
					return 3;
				else if (lotPlaceCandidate.IndexX < roadResult.IndexX)
					return 1;
				else if (lotPlaceCandidate.IndexY > roadResult.IndexY)
					return 2;
				else
					return 0;
			}
			// Socket is womething else than Road, try logic with it's parent (that should be Road)
			else if (roadResult.ParentSocket != null)
			{
				roadResult = roadResult.ParentSocket;
				if (roadResult.HasFlag(Socket.TypeFlags.Road))
				{
					// Socket is self-road, lot node is adjacent to it and road is found.
					if (lotPlaceCandidate.IndexX > roadResult.IndexX)
						return 3;
					else if (lotPlaceCandidate.IndexX < roadResult.IndexX)
						return 1;
					else if (lotPlaceCandidate.IndexY > roadResult.IndexY)
						return 2;
					else
						return 0;
				}
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// Grows a street network by repeatedly taking the lowest-priority segment, checking it
		/// against nearby streets, water and slopes, and queuing up to two follow-up segments from
		/// its ends that alternately cross or follow the downhill flow.
		/// </summary>
		public class PopDensityRoadCreator : IRoadCreator
		{
			/// <summary>
			/// An axis-aligned candidate segment whose SocketPath and Length are rebuilt whenever
			/// an end changes.
			/// </summary>
			private class PriorityQueueItem
			{
				public Vector2i PathStart { get; private set; }
				public Vector2i PathEnd { get; private set; }
				public int Lanes { get; private set; }
				public int Priority { get; private set; }
				public Vector2i Normal { get; private set; }
				public int Length { get; private set; }

				public List<Socket> SocketPath = new List<Socket>();

				public PriorityQueueItem(Vector2i _startIndex, Vector2i _endIndex, int _lanes, int _priority)
				{
					PathStart = _startIndex;
					PathEnd = _endIndex;
					Lanes = _lanes;
					Priority = _priority;
					calculateData();
				}

				private void calculateData()
				{
					// Only one axis counts: any x difference takes the sign of x and ignores y; a
					// zero x gives ±y, and a zero-length segment gets -y.
					Vector2i normalCandidate = PathEnd - PathStart;
					if (normalCandidate.x == 0)
					{
						normalCandidate.y = normalCandidate.y > 0 ? 1 : -1;
						normalCandidate.x = 0;

					}
					else
					{
						normalCandidate.x = normalCandidate.x > 0 ? 1 : -1;
						normalCandidate.y = 0;
					}

					Normal = normalCandidate;

					Vector2i candidate = PathStart;

					SocketPath.Clear();
					// Walks from start in Normal steps and includes both ends, so (0,0) to (3,0)
					// gives four sockets. The walk ends only on reaching PathEnd or leaving the
					// grid, so an end off the start's row or column gives a path that runs to the
					// grid border.
					while (candidate != PathEnd)
					{
						Socket socket;
						if (!GenerationRules.Instance.TryGetSocketByGridPos(candidate.x, candidate.y, out socket))
							break;

						SocketPath.Add(socket);
						candidate += Normal;
						if (candidate == PathEnd)
						{
							if (!GenerationRules.Instance.TryGetSocketByGridPos(candidate.x, candidate.y, out socket))
								break;

							SocketPath.Add(socket);
						}
					}

					Length = SocketPath.Count;

				}

				/// <summary>
				/// Rebuilds SocketPath, so indices into the old path no longer match.
				/// </summary>
				public void ModifyPathEndIndex(Vector2i _index)
				{
					PathEnd = _index;
					calculateData();
				}

				public void ModifyPathStartIndex(Vector2i _index)
				{
					PathStart = _index;
					calculateData();
				}
			}

			private Vector2i startPosition;
			private int maxDistance;

			/// <summary>
			/// Flips after each accepted segment and is not reset by CreateRoads, so a reused
			/// instance starts with the parity the previous run left.
			/// </summary>
			private bool major = true;

			/// <summary>
			/// The first segment runs east from start for 8 times a random factor drawn with bounds
			/// 4 and 6, and at most 2000 paths are produced.
			/// </summary>
			public List<Path> CreateRoads(Socket startPosition, HubRule hubRule, int maxDistance)
			{
				List<Path> _paths = new List<Path>();
				this.startPosition = startPosition.Index;
				this.maxDistance = maxDistance;

				int minTownshipLotSize = 4;
				int maxTownshipLotSize = 6;

				int expansionSize = 8;

				List<PriorityQueueItem> priorityQueue = new List<PriorityQueueItem>()
				{
					{ new PriorityQueueItem(startPosition.Index, startPosition.Index + (new Vector2i(1, 0) * expansionSize * GenerationRules.Instance.Random.NextInt(minTownshipLotSize, maxTownshipLotSize)), 2, 0) }
				};

				while (priorityQueue.Count > 0 && _paths.Count < 2000)
				{
					// The list is re-sorted every round; OrderBy is stable, so equal priorities
					// stay in insertion order.
					priorityQueue = priorityQueue.OrderBy(qi => qi.Priority).ToList();
					PriorityQueueItem current = priorityQueue[0];
					priorityQueue.RemoveAt(0);

					// The check may trim or extend current, and the Path is built afterward from
					// the adjusted ends.
					if (localConstraintsValid(current))
					{
						_paths.Add(new Path(current.PathStart, current.PathEnd, current.Lanes, Socket.TypeFlags.Street));
						priorityQueue.AddRange(getGlobalGoals(current));
						major = !major;
					}
				}

				return _paths;
			}

			/// <summary>
			/// From the segment end it heads right of the end socket's downhill flow on major
			/// rounds, or along it otherwise; from the start it heads left of the flow, or against
			/// it. Each leg is 6 times a random factor drawn with bounds 2 and 4, and is dropped
			/// when its end is off the grid. The goals get the parent priority plus 2 and plus 3.
			/// </summary>
			private List<PriorityQueueItem> getGlobalGoals(PriorityQueueItem _pqi)
			{
				List<PriorityQueueItem> goals = new List<PriorityQueueItem>();

				Socket startSocket;
				Vector2i direction = _pqi.PathEnd - _pqi.PathStart;
				if (direction.x == 0)
				{
					direction.y = direction.y > 0 ? 1 : -1;
					direction.x = 0;

				}
				else
				{
					direction.x = direction.x > 0 ? 1 : -1;
					direction.y = 0;
				}

				int goalPriority = 1;
				int minTownshipLotSize = 2;
				int maxTownshipLotSize = 4;
				int roadSegmentLength = 6;

				if (GenerationRules.Instance.TryGetSocketByGridPos(_pqi.PathEnd.x, _pqi.PathEnd.y, out startSocket))
				{
					if (major)
						direction = XUtils.GetNormalRight(startSocket.DownhillFlowVector);
					else
						direction = startSocket.DownhillFlowVector;

					Vector2i candidate = startSocket.Index + (direction * roadSegmentLength * GenerationRules.Instance.Random.NextInt(minTownshipLotSize, maxTownshipLotSize));

					Socket endSocket;
					if (GenerationRules.Instance.TryGetSocketByGridPos(candidate.x, candidate.y, out endSocket))
					{
						goals.Add(new PriorityQueueItem(startSocket.Index, endSocket.Index, 2, _pqi.Priority + 1 + goalPriority++));
					}
				}

				if (GenerationRules.Instance.TryGetSocketByGridPos(_pqi.PathStart.x, _pqi.PathStart.y, out startSocket))
				{
					if (major)
						direction = XUtils.GetNormalLeft(startSocket.DownhillFlowVector);
					else
						direction = startSocket.DownhillFlowVector * -1;

					Vector2i candidate = startSocket.Index + (direction * roadSegmentLength * GenerationRules.Instance.Random.NextInt(minTownshipLotSize, maxTownshipLotSize));

					Socket endSocket;
					if (GenerationRules.Instance.TryGetSocketByGridPos(candidate.x, candidate.y, out endSocket))
					{
						goals.Add(new PriorityQueueItem(startSocket.Index, endSocket.Index, 2, _pqi.Priority + 1 + goalPriority++));
					}
				}

				return goals;
			}

			/// <summary>
			/// Accepts, rejects or trims a segment. Whenever it moves an end it returns at once, so
			/// the loop never continues over the rebuilt SocketPath; a moved segment is kept only
			/// if at least four sockets remain (Length &gt; 3).
			/// </summary>
			private bool localConstraintsValid(PriorityQueueItem _pqi)
			{
				Vector2i direction = _pqi.PathEnd - _pqi.PathStart;
				if (direction.x == 0)
				{
					direction.y = direction.y > 0 ? 1 : -1;
					direction.x = 0;

				}
				else
				{
					direction.x = direction.x > 0 ? 1 : -1;
					direction.y = 0;
				}

				// Only the segment start is measured against maxDistance, so a segment can end
				// farther out.
				if (Vector2.Distance(new Vector2(startPosition.x, startPosition.y), new Vector2(_pqi.PathStart.x, _pqi.PathStart.y)) > maxDistance)
				{
					return false;
				}

				for (int i = 0; i < _pqi.Length; i++)
				{
					int localSearchRadius = Mathf.Min(5, _pqi.Length);

					// An interior cell with more than one Street cell in the band of
					// localSearchRadius cells across the segment rejects the whole segment.
					if (i > 0 && i < _pqi.Length - 1 && GetNeighborCountWithRoad(_pqi.SocketPath[i].IndexX, _pqi.SocketPath[i].IndexY, direction, localSearchRadius) > 1)
					{
						return false;
					}

					// Meeting an existing street ends the segment there as a junction; meeting one
					// at the second cell rejects it.
					if (i > 0 && _pqi.SocketPath[i].HasFlag(Socket.TypeFlags.Street))
					{
						if (i == 1)
							return false;

						_pqi.ModifyPathEndIndex(_pqi.SocketPath[i].Index);
						return true;
					}

					// Water trims the segment to the cell before it; water at the first cell
					// rejects the segment.
					if (_pqi.SocketPath[i].HasFlag(Socket.TypeFlags.Water))
					{
						if (i > 0)
						{
							_pqi.ModifyPathEndIndex(_pqi.SocketPath[i - 1].Index);
							return _pqi.Length > 3;
						}

						return false;
					}

					// A height jump above 4 to the next cell makes the current cell the new end.
					if (i + 1 < _pqi.Length && Mathf.Abs(_pqi.SocketPath[i].Height - _pqi.SocketPath[i + 1].Height) > 4)
					{
						_pqi.ModifyPathEndIndex(_pqi.SocketPath[i].Index);
						return _pqi.Length > 3;
					}

					// When the cell just past the end is a Road cell, the segment is extended by
					// one to join it.
					if (i == _pqi.Length - 1)
					{
						Vector2i positionCandidate = _pqi.SocketPath[i].Index + _pqi.Normal;
						Socket current;
						if (GenerationRules.Instance.TryGetSocketByGridPos(positionCandidate.x, positionCandidate.y, out current))
						{
							if (current.HasFlag(Socket.TypeFlags.Road))
							{
								_pqi.ModifyPathEndIndex(current.Index);
								return _pqi.Length > 3;
							}
						}
					}
				}

				return true;
			}

			/// <summary>
			/// Counts cells in the (2*radius+1) square around (_x,_y), center excluded, whose
			/// height equals height exactly; off-grid cells are not counted.
			/// </summary>
			private int GetNeighborCountWithHeight(int _x, int _y, byte height, int radius = 1)
			{
				int count = 0;

				Socket socket;
				for (int x = _x - radius; x <= _x + radius; x++)
				{
					for (int y = _y - radius; y <= _y + radius; y++)
					{
						if (_x != x || _y != y)
						{
							if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out socket))
							{
								if (socket.Height == height)
								{
									count++;
								}
							}
						}
					}
				}

				return count;
			}

			/// <summary>
			/// Counts Street cells, center excluded, in a box that reaches radius cells along an
			/// axis only where the left or right normal of _dir has a nonzero component on that
			/// axis; with normals perpendicular to _dir, the box is a strip across the direction.
			/// </summary>
			private int GetNeighborCountWithRoad(int _x, int _y, Vector2i _dir, int radius = 1)
			{
				int count = 0;

				Socket socket;
				Vector2i rightDir = XUtils.GetNormalRight(_dir);
				Vector2i leftDir = XUtils.GetNormalLeft(_dir);
				for (int x = _x - (radius * Mathf.Abs(leftDir.x)); x <= _x + (radius * Mathf.Abs(rightDir.x)); x++)
				{
					for (int y = _y - (radius * Mathf.Abs(leftDir.y)); y <= _y + (radius * Mathf.Abs(rightDir.y)); y++)
					{
						if (_x != x || _y != y)
						{
							if (GenerationRules.Instance.TryGetSocketByGridPos(x, y, out socket))
							{
								if (socket.HasFlag(Socket.TypeFlags.Street))
								{
									count++;
								}
							}
						}
					}
				}

				return count;
			}
		}

		/// <summary>
		/// Street generator that rewrites the hub rule's axiom Level times and then reads the
		/// result as turtle commands: F moves and marks a road, + and - turn a quarter, and [ and ]
		/// save and restore position and heading.
		/// </summary>
		public class RoadCreator : IRoadCreator
		{
			/// <summary>
			/// Static, so shared by every instance; CreateRoads overwrites LenMod with the hub
			/// rule's LengthMultiplier.
			/// </summary>
			public static int Level = 4;
			public static int LenMod = 1;
			public static string Axiom = "[K]XF+YF*[K]XF+YF*[K]XF+YF*[K]XF+YF*";
			
			public static Dictionary<string, string> rules = new Dictionary<string, string>
			{
				{ "K", "[FFFF]" },
				{ "Y", "-FF[YX]" },
				{ "X", "+FF[XY]" },
				{ "S", "FFF" },
				{ "M", "FFFFFF" },
				{ "L", "FFFFFFFFF" }
			};


			WorldGenerationEngine.Utils.RandomNumberGenerator rand;
			int facingDirection;

			/// <summary>
			/// Hashes of segments already emitted in the current run.
			/// </summary>
			private List<int> roadCache;
			private int roadHash;
			/// <summary>
			/// A single saved value, not a stack: each [ overwrites it and each ] restores the
			/// latest one.
			/// </summary>
			private int lenModSave;

			/// <summary>
			/// Stacks for [ and ], with the last element on top.
			/// </summary>
			private List<Vector2> savedPositions, savedDirections;

			/// <summary>
			/// The initial heading is (0, length), and each F moves by the heading times LenMod.
			/// </summary>
			public int length = 2;
			public int maxDist = 100;


			private string axiom = "";

			private List<Path> paths;

			private Vector2 currentPosition, movementVector;

			private Vector2
				moveVect,
				nextPos;

			private Socket
				currSocket,
				nextSocket;

			public List<Path> CreateRoads(
				Socket startPosition,
				HubRule hubRule,
				int maxDistance)
			{
				// Uses the hub rule's axiom and the static Level.
				return CreateRoads(startPosition, hubRule, hubRule.StreetGenData.Axiom, Level, maxDistance);
			}

			/// <summary>
			/// Each of the Level rounds rewrites every character: one with a rule becomes the
			/// rule's text, '*' becomes a random AltCommands entry, and others stay. With a rule S
			/// to FFF, 'S+' becomes 'FFF+' in one round.
			/// </summary>
			private void generateAxiom(HubRule hubRule)
			{
				for (int i = 0; i < Level; i++)
				{
					var new_axiom = string.Empty;
					for (int j = 0; j < axiom.Length; j++)
					{
						var rule = axiom[j];
						if (hubRule.StreetGenData.Rules.ContainsKey(rule.ToString()))
						{
							new_axiom += hubRule.StreetGenData.Rules[rule.ToString()];
							continue;
						}
						else if (rule == '*')
						{
							new_axiom += hubRule.StreetGenData.AltCommands[rand.NextInt(0, hubRule.StreetGenData.AltCommands.Length)];
							continue;
						}
						new_axiom += rule;
					}
					axiom = new_axiom;
				}
			}

			/// <summary>
			/// Creates the road network by making use of a L-System
			/// </summary>
			/// <param name="startPosition">Socket position where the road network should start growing</param>
			/// <param name="startAxiom">Start axiom to being with, typically not changed in this Method</param>
			/// <param name="level">How many times the axiom should be tested against the iteration rules</param>
			/// <returns>The road paths that were created</returns>
			public List<Path> CreateRoads(
				Socket startPosition,
				HubRule hubRule,
				string startAxiom,
				int level,
				int maxDistance = 100)
			{
				roadCache = new List<int>();
				savedPositions = new List<Vector2>();
				savedDirections = new List<Vector2>();
				lenModSave = hubRule.StreetGenData.LengthMultiplier;
				paths = new List<Path>();
				axiom = startAxiom;
				LenMod = lenModSave;


				// Seeds from the generation seed combined with a hash of the start area's center
				// written as text, reusing the generator if one exists.
				if (rand == null) rand = new WorldGenerationEngine.Utils.RandomNumberGenerator(GenerationRules.Instance.Seed + string.Format("x:{0} y:{1}", startPosition.Area.center.x.ToCultureInvariantString(), startPosition.Area.center.y.ToCultureInvariantString()).GetHashCode());
				else rand.SetSeed(GenerationRules.Instance.Seed + string.Format("x:{0} y:{1}", startPosition.Area.center.x.ToCultureInvariantString(), startPosition.Area.center.y.ToCultureInvariantString()).GetHashCode());

				generateAxiom(hubRule);

				currentPosition = new Vector2(startPosition.IndexX, startPosition.IndexY);
				movementVector = new Vector2(0, length);


				startPosition.AddFlag(Socket.TypeFlags.Road);

				if (rand == null) rand = new WorldGenerationEngine.Utils.RandomNumberGenerator(GenerationRules.Instance.Seed + string.Format("x:{0} y:{1}", startPosition.Area.center.x.ToCultureInvariantString(), startPosition.Area.center.y.ToCultureInvariantString()).GetHashCode());
				else rand.SetSeed(GenerationRules.Instance.Seed + string.Format("x:{0} y:{1}", startPosition.Area.center.x.ToCultureInvariantString(), startPosition.Area.center.y.ToCultureInvariantString()).GetHashCode());
				for (int i = 0; i < axiom.Length; i++)
				{
					switch (axiom[i])
					{
						case 'F':
							// Moves by the heading times LenMod; cells are found by flooring the
							// position.
							moveVect = movementVector * LenMod;
							nextPos = currentPosition + moveVect;

							if (!GenerationRules.Instance.TryGetSocketByGridPos(Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(currentPosition.y), out currSocket))
							{
								continue;
							}
							if (!GenerationRules.Instance.TryGetSocketByGridPos(Mathf.FloorToInt(nextPos.x), Mathf.FloorToInt(nextPos.y), out nextSocket))
							{
								continue;
							}
							// Check if we out!
							if (Vector2.Distance(new Vector2(startPosition.Index.x, startPosition.Index.y), new Vector2(nextSocket.Index.x, nextSocket.Index.y)) > maxDistance)
							{
								// A step that would end farther than maxDistance from start is not
								// taken; the current cell gets PavedRoad instead and the turtle
								// stays put.
								currSocket.AddFlag(Socket.TypeFlags.PavedRoad);
								continue;
							}

							if (nextSocket.HasFlag(Socket.TypeFlags.Water) || Mathf.Abs(currSocket.Height - nextSocket.Height) > 8)
							{
								// Water or a height change above 8 also blocks the step without
								// moving.
								continue;
							}
							currentPosition = nextPos;

							nextSocket.AddFlag(Socket.TypeFlags.Road);

							// Summing the two endpoint hashes gives the same key for A to B and B
							// to A, so a segment walked either way is emitted once. The turtle has
							// already moved and flagged the cell either way.
							roadHash = new Vector2(currSocket.IndexX, currSocket.IndexY).ToCultureInvariantString().GetHashCode() + new Vector2(nextSocket.IndexX, nextSocket.IndexY).ToCultureInvariantString().GetHashCode();
							if (roadCache.Contains(roadHash))
							{
								continue;
							}
							roadCache.Add(roadHash);
							paths.Add(new Path(currSocket, nextSocket, 2, Socket.TypeFlags.Street));

							break;
						case '+':
							// '+' turns clockwise, so (0,2) becomes (2,0); '-' turns the other
							// way, (0,2) to (-2,0).
							movementVector = new Vector2(movementVector.y, -movementVector.x);
							break;
						case '-':
							movementVector = new Vector2(-movementVector.y, movementVector.x);
							break;
						case '[':
							savedPositions.Add(currentPosition);
							savedDirections.Add(movementVector);
							lenModSave = LenMod;
							break;
						case ']':
							// Restores the state from the latest '[' and pops it.
							currentPosition = savedPositions[savedPositions.Count - 1];
							movementVector = savedDirections[savedDirections.Count - 1];
							LenMod = lenModSave;
							savedPositions.RemoveAt(savedPositions.Count - 1);
							savedDirections.RemoveAt(savedDirections.Count - 1);
							break;
						// Other characters, such as rule letters left after expansion, do nothing.
						default:
							continue;
					}
				}

				return paths;
			}
		}
		/// <summary>
		/// Common entry point for PopDensityRoadCreator and RoadCreator: build street Path segments
		/// around a start socket within maxDistance.
		/// </summary>
		public interface IRoadCreator
		{
			List<Path> CreateRoads(
				Socket startPosition,
				HubRule hubRule,
				int maxDistance);
		}
	}
}
