/*
 * A static class of debug state and tools that other game code reads and sets, such as counters,
 * toggles and attack speed multipliers. GenerateNavigationMesh turns a level's floor polygons into
 * linked path nodes. LoadScene caches a scene's node edges and links as vertex lists, and
 * DrawNavigationLines replays those lists each frame. The other draw methods add path, ledge, snow
 * and text overlays, and the rest set sky colors, move the debug camera, switch resolution and
 * build a test scene. ForegroundBatch must be assigned before DrawSpecs or DrawDebugText run.
 */
using System;
using System.Collections.Generic;

using Vulpine;
using Vulpine.Level;
using Vulpine.Camera;
using Vulpine.Network;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Animation;
using Vulpine.Graphics;
using Vulpine.Mathematics;

using Net = Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MelveTro
{
	public static class Debug
	{
		/// <summary>
		/// Load timings shown by DrawDebugText with a "ms" label; StartDebugScenario fills
		/// LevelLoadTime from Data.ElapsedRealTime.
		/// </summary>
		public static int ExLoadTime, LevelLoadTime, GenerationTime;

		/// <summary>
		/// FollowPoint and FollowLine are set outside this class and drawn in maroon by
		/// DrawInsideNode while the scene holds a second character.
		/// </summary>
		public static Vector3 FollowPoint;
		public static Line FollowLine;

		/// <summary>
		/// Path node of the scene's second character, kept between frames. DrawInsideNode refreshes
		/// it only on frames that pass its timer check, and draws it in cyan when DebugDrawSet is
		/// 2.
		/// </summary>
		static PathNode wileyNode;

		/// <summary>
		/// Shown by DrawDebugText as "P1 PosA" and "P1 PosB".
		/// </summary>
		public static Vector3 FloatTestA;
		public static Vector3 FloatTestB;

		public static bool IsBar = false;

		public static float ClientPositionDif;
		public static float ClientPositionDif2;
		public static float ClientVelocityDif;

		public static int ChangeCount = 0;
		public static int ChangesPerSec = 0;

		public static int BitCount;
		public static int BytePerSec;

		public static int CharactersDrawn = 0;

		/// <summary>
		/// Shown as "Test Value" in the debug text.
		/// </summary>
		public static float TestValue = 0f;
		static float spin = 0f;

		public static Line testLine;
		public static Vector3 testPoint;
		public static Vector3 testPoint2;

		public static Line CamLine;

		public static BoundingSphere TestSphere;

		static Vector2 snowMove;

		public static bool IsDrawUpdateDisabled = false;

		/// <summary>
		/// Sprite batch for the debug text. DrawSpecs and DrawDebugText call Begin on it, so it
		/// must be assigned before either of them runs.
		/// </summary>
		public static SpriteBatch ForegroundBatch;

		public static Vector3 TestVector;

		public static float AIDist = 0;
		public static bool AIInRange = false;

		#region Input & Net

		/// <summary>
		/// Read by DrawDebugText, which shows the camera position in Camera mode and the player
		/// character's position otherwise.
		/// </summary>
		public static ControlMode KeyboardMode = ControlMode.Player;

		public enum ControlMode { Player, Camera, Left }

		#endregion

		#region Net
		
		public static Vector3 AITargetPos;
		public static int PlayerTargetedCount = 0;

		public static bool IsCameraSwitched = false;

		public static double FullSendStamp = 0, SendStamp = 0;
		public static int FullPacketLength = 0, PacketLength = 0;
		public static int GameTurnCounter = 0;
		public static int GameTurnsPerTurn = 0;
		public static int TestSendsPerSecond = 0;
		public static int NetRunSeconds = 0;
		public static bool IsNetworkHalted = false;

		/// <summary>
		/// Chooses between the two debug scene overlays. When true, DrawNavigationLines draws and
		/// DrawLedges returns at once; when false, only the ledges are drawn.
		/// </summary>
		public static bool IsPathRendering = true;

		public static int PathNodeCount = 0;
		static List<VertexPositionColor> nodeTris = new List<VertexPositionColor>();
		/// <summary>
		/// Vertices in pairs, one pair per node edge, so Count / 2 is the number of line primitives
		/// drawn.
		/// </summary>
		static List<VertexPositionColor> nodeLines = new List<VertexPositionColor>();
		/// <summary>
		/// Pairs running from a node's center to a connected node's center. Each is added from the
		/// connection list of the node it starts at.
		/// </summary>
		static List<VertexPositionColor> nodeLinkLines = new List<VertexPositionColor>();
		/// <summary>
		/// Drawn as points by DrawNavigationLines, on top of the navigation lines.
		/// </summary>
		public static List<VertexPositionColor> errorPoints = new List<VertexPositionColor>();
		public static List<KeyValuePair<Line, Color>> errorLines = new List<KeyValuePair<Line, Color>>();

		/// <summary>
		/// Path from the scene's second character to the player, filled through ref by
		/// GameIntelligence.GetTargetPath and kept between frames, so it is still drawn on frames
		/// that skip the recompute.
		/// </summary>
		static List<Pathway> lastPath = new List<Pathway>();
		static List<Pathway> lastSmoothPath = new List<Pathway>();

		/// <summary>
		/// Real-time stamp of the last path recompute in DrawInsideNode.
		/// </summary>
		static int lastTime = 0;
		
		public static string NetDebugMessage = "- - -";
		public static string NetVerboseMessage = "- - -";

		/// <summary>
		/// NetPhase as seen on the previous DrawDebugText call. A drop in NetPhase makes the
		/// dotTest text show black for that one frame.
		/// </summary>
		static int lastNetPhase = 0;

		public static bool IsNetControlChanged = false;

		#endregion

		#region Net Visuals
		
		public static bool DrawShadows = true;
		public static bool DrawLevel = true;
		public static bool DrawCharacters = true;
		public static bool DrawWeapons = true;
		public static bool IsLightingOn = true;
		public static bool IsTextureOn = true;
		public static bool DrawInterface = true;

		#endregion

		#region Animation Debug

		static float dotTest = 0f;

		#endregion

		/// <summary>
		/// Reused each frame by RenderGeneralDebugScene; SetClosestCharacter fills it and index 0
		/// is used as the path target.
		/// </summary>
		static List<Character> closestCharacters = new List<Character>(12);

		public static bool IsAnimationSmooth = false;
		public static bool IsDebugEnabled = false;
		public static bool IsDebugMusicEnabled = true;
		public static bool IsUsingWindowsFolder = false;
		public static bool SplitScreen = false;
		public static int CollisionChecks = 0;
		public static int DebugDrawSet = 0;
		/// <summary>
		/// Static initializers run in the order they are written, so this copies IsDebugEnabled's
		/// starting false. Changing IsDebugEnabled later does not change it.
		/// </summary>
		public static bool SeperateControls = IsDebugEnabled;
		/// <summary>
		/// ID of the character that DrawDebugText reports as the second character; the player
		/// stands in when no character has this ID.
		/// </summary>
		public static int ExGuyID = 1;
		public static bool AIOn = true;
		public static bool IsCollisionDisabled = false;
		public static bool IsAnimationDisabled = false;
		public static bool IsPathfindingEnabled = true;
		public static bool IsAutoCamEnabled = false;
		/// <summary>
		/// Distance that UpdateDebugCamera keeps between the locked camera and the point it
		/// follows.
		/// </summary>
		public static float CameraDistance = 3000f;
		/// <summary>
		/// Multipliers returned by GetAttackSpeedAdjustment; 1 leaves the attack speed unchanged.
		/// </summary>
		public static float LightAttackSpeedAdjust = 1f;
		public static float StandardAttackSpeedAdjust = 1f;
		public static float StrongAttackSpeedAdjust = 1f;

		public static MovingPath ActRail;
		public static MovingPath ActRail2;

		#region Path Refinement

		/// <summary>
		/// Copies every line of additionNode into baseNode except the one at index matchLineID.
		/// Passing -1 copies all of them, since no index equals -1. additionNode itself is left as
		/// it was.
		/// </summary>
		static void MergeNodes(PathNode baseNode, PathNode additionNode, int matchLineID)
		{
			for (int i = 0; i < additionNode.Lines.Count; i++)
			{
				if (i != matchLineID)
				{
					baseNode.AddLine(additionNode.Lines[i]);
				}
			}
		}

		/// <summary>
		/// For each ordered pair of nodes, removes every edge they share from both nodes. If any
		/// were shared, it moves o's entries in usedTris over to n, copies o's remaining lines into
		/// n and drops o from the list. Nodes that touch along an edge thereby become one node
		/// whose outline no longer includes the inner edge.
		/// </summary>
		static void RemoveSameLines(List<PathNode> pathNodes, List<KeyValuePair<PathNode, LevelPolygon>> usedTris)
		{
			for (int n = 0; n < pathNodes.Count; n++)
			{
				for (int o = 0; o < pathNodes.Count; o++)
				{
					if (n != o)
					{
						bool mergeNodes = false;
						for (int i = 0; i < pathNodes[n].Lines.Count; i++)
						{
							for (int j = 0; j < pathNodes[o].Lines.Count; j++)
							{
								if (pathNodes[n].Lines[i].SameLine(pathNodes[o].Lines[j]))
								{
									mergeNodes = true;
									
									// Both copies of the shared edge go. i is stepped back because
									// the next line has moved into slot i. The break leaves the j
									// loop, since Lines[i] now holds a different line.
									pathNodes[n].Lines.RemoveAt(i);
									pathNodes[o].Lines.RemoveAt(j);
									i--;

									break;
								}
							}
						}
						
						if (mergeNodes)
						{
							for (int i = 0; i < usedTris.Count; i++)
							{ 
								var used = usedTris[i];
								if (used.Key == pathNodes[o])
								{
									usedTris[i] = new KeyValuePair<PathNode,LevelPolygon>(pathNodes[n], usedTris[i].Value);
								}
							}

							MergeNodes(pathNodes[n], pathNodes[o], -1);
							pathNodes.RemoveAt(o);

							// Removing index o shifts every later node down by one. n is lowered
							// when it lay after o, so it still names the same node, and o is
							// lowered so the node that moved into slot o is checked next.
							if (o < n)
								n--;
							o--;
						}
					}
				}
			}
		}

		/// <summary>
		/// Wraps an index into the range 0 to count - 1, as when walking a closed polygon. For
		/// example, RoundPoint(-1, 5) gives 4 and RoundPoint(7, 5) gives 2. A count of 0 returns
		/// the index as it is.
		/// </summary>
		public static int RoundPoint(int pointIndex, int count)
		{
			if (count == 0)
				return pointIndex;

			while (pointIndex >= count)
				pointIndex -= count;

			for (; pointIndex < 0; pointIndex += count) ;
			return pointIndex;
		}

		/// <summary>
		/// Makes a triangle from the previous, current and next points, wrapping at both ends, and
		/// calls the point concave when that triangle's normal points down. The sign of the normal
		/// depends on the order of the points, so the answer relies on the whole list having one
		/// consistent winding.
		/// </summary>
		public static bool IsPointConcave(List<Vector3> points, int pointIndex)
		{
			int x = RoundPoint(pointIndex - 1, points.Count);
			int z = RoundPoint(pointIndex + 1, points.Count);

			Triangle a = new Triangle(points[x], points[pointIndex], points[z]);

			return a.GetNormal().Y < 0;
		}

		/// <summary>
		/// Builds one node for each non-passive polygon whose first triangle counts as floor. It
		/// then splits edges so that neighbors share matching edges, links nodes across those
		/// edges, sets each node's bounding box, and orders each node's points into a loop with a
		/// center. Later steps read what earlier ones produce: connections need the split edges,
		/// and the loop walk needs edges that meet at equal endpoints.
		/// </summary>
		public static List<PathNode> GenerateNavigationMesh(Vulpine.Level.Level level)
		{
			List<PathNode> pathNodes = new List<PathNode>();
			foreach (LevelPolygon polygon in level.Polygons)
			{
				if(!polygon.IsPassive)
				{
				Triangle tri = polygon.GetTriangle(0);
				if(GameCollision.GetIsFloor(tri.GetNormal()))
				{
					PathNode node = new PathNode();
					node.AddPolygonLines(polygon);
					node.PlaneNormal = tri.GetNormal();

					pathNodes.Add(node);
					node.IdentificationColor = ColorHelp.RandomColor(255, 0, 255);
				}}
			}

			#region Patching

			for (int a = 0; a < pathNodes.Count; a++)
			{
				for (int b = 0; b < pathNodes.Count; b++)
				{
					if (a != b)
					{
						for (int c = 0; c < pathNodes[a].Lines.Count; c++)
						{
							for (int d = 0; d < pathNodes[b].Lines.Count; d++)
							{
								Line aLine = pathNodes[a].Lines[c];
								Line bLine = pathNodes[b].Lines[d];

								// Dot product of the two unit edge directions. Beyond ±0.99 the
								// edges are parallel or opposite to within about 8 degrees, and
								// only then can one edge lie along the other.
								float similarity = Vector3.Dot(Data.Normalize(aLine.P2 - aLine.P1), Data.Normalize(bLine.P2 - bLine.P1));
								if (similarity > 0.99f || similarity < -0.99f)
								{
									// When an end of a's edge falls inside b's edge (using
									// tolerances 1 and 5), b's edge is split at that point. Its
									// pieces can then match a's edge exactly when SameLine is used
									// in the connection step. Lines.Count is read again on each
									// pass of the d loop, so inserted pieces are checked as well.
									if (Collide.PointWithinLine(aLine.P1, bLine, 1f, 5f))
									{
										// The split inserts the remaining piece right after edge d
										// and shortens edge d to end at the shared point. Line
										// appears to be a value type, since it is written back into
										// the list below.
										pathNodes[b].InsertLine(d + 1, new Line(bLine.P2, aLine.P1));
										bLine.P2 = aLine.P1;
									}

									if (Collide.PointWithinLine(aLine.P2, bLine, 1f, 5f))
									{
										pathNodes[b].InsertLine(d + 1, new Line(bLine.P2, aLine.P2));
										bLine.P2 = aLine.P2;
									}
									
									pathNodes[b].Lines[d] = bLine;
								}
							}
						}
					}
				}
			}

			#endregion
			#region Connections

			// Links two nodes when an edge of one is the SameLine of an edge of the other. Each
			// AddConnection call is given the index of the matching edge within the node it is
			// called on. Both (a, b) and (b, a) are visited, so each shared edge leads to two
			// calls in each direction; AddConnection decides what to do with repeats.
			for (int a = 0; a < pathNodes.Count; a++)
			{
				for (int b = 0; b < pathNodes.Count; b++)
				{
					if (a != b)
					{
						for (int i = 0; i < pathNodes[a].Lines.Count; i++)
						{
							for (int j = 0; j < pathNodes[b].Lines.Count; j++)
							{
								if (pathNodes[b].Lines[j].SameLine(pathNodes[a].Lines[i]))
								{
									pathNodes[a].AddConnection(pathNodes[b], j);
									pathNodes[b].AddConnection(pathNodes[a], i);
								}
							}
						}
					}
				}
			}

			#endregion
			#region Bounding

			// The first point collapses the box onto itself and every later endpoint grows it, so
			// the box fits the edges exactly. A node with no edges keeps a default Cube.
			foreach (PathNode node in pathNodes)
			{
				bool didInit = false;
				node.Bound = new Cube();

				foreach (Line line in node.Lines)
				{
					if (!didInit)
					{
						node.Bound.Collapse(line.P1);
						didInit = true;
					}
					else
						node.Bound.Union(line.P1);

					node.Bound.Union(line.P2);
				}
			}

			#endregion
			#region Sorting Array

				//Assign a unique index to each node.
                for (int a = 0; a < pathNodes.Count; a++)
                {
                    pathNodes[a].Index = a;
                }

				//Order the edge points of each node into a loop, so the node can be drawn
				//as a triangle fan around its center.
				foreach (PathNode node in pathNodes)
				{
					// Walks the edges in chain order. After the first edge, each pass attaches any
					// unlinked edge that has an endpoint equal to the current last point, and
					// writes its other endpoint into the next slot. Example for edges AB, BC, CA:
					// the array starts as [A, B, _]; BC matches B, so slot 2 gets C; CA matches C,
					// so slot (3 % 3) = 0 gets A again, and the loop ends. Points must match
					// exactly, and each node needs at least two edges.
					Vector3[] array = new Vector3[node.Lines.Count];
					bool[] linkedArray = new bool[node.Lines.Count];

					array[0] = node.Lines[0].P1;
					array[1] = node.Lines[0].P2;
					linkedArray[0] = true;

					int arrayPos = 1;
					while (arrayPos < node.Lines.Count)
					{
						for (int a = 0; a < node.Lines.Count; a++)
						{
							if (!linkedArray[a])
							{
								bool searchAgain = false;
								if (node.Lines[a].P1 == array[arrayPos])
								{
									array[(arrayPos + 1) % node.Lines.Count] = node.Lines[a].P2;
									searchAgain = true;
								}
								else if (node.Lines[a].P2 == array[arrayPos])
								{
									array[(arrayPos + 1) % node.Lines.Count] = node.Lines[a].P1;
									searchAgain = true;
								}
								
								if (searchAgain)
								{
									arrayPos++;
									linkedArray[a] = true;
								}
							}
						}
					}

					// The center is the mean of all loop points. Points added by the patching
					// splits count too, so it is not always the polygon's centroid.
					Vector3 center = array[0];
					for (int c = 1; c < array.Length; c++)
					{
						center += array[c];
					}
					center /= array.Length; 
					node.Center = center;
					node.Array = array;
				}

			#endregion

			return pathNodes;
		}

		/// <summary>
		/// Called for each level as it is loaded. Rebuilds the navigation lines that
		/// DrawNavigationLines draws: each path node's edges in its own color and a white link
		/// between the centers of connected nodes.
		/// </summary>
		public static void LoadScene(Scene scene)
		{
			nodeLines.Clear();
			nodeLinkLines.Clear();

			foreach (PathNode node in scene.PathNodes)
			{
				foreach (Line line in node.Lines)
				{
					nodeLines.Add(new VertexPositionColor(line.P1, node.IdentificationColor));
					nodeLines.Add(new VertexPositionColor(line.P2, node.IdentificationColor));
				}

				foreach (PathConnection connection in node.Connections)
				{
					// Each connection adds one pair of vertices, so a link listed by both nodes is
					// drawn twice, once from each end.
					nodeLinkLines.Add(new VertexPositionColor(node.Center, Color.White));
					nodeLinkLines.Add(new VertexPositionColor(connection.Node.Center, Color.White));
				}
			}
		}

		/// <summary>
		/// Draws the cached node edges and links both as lines and as points, so that vertices also
		/// show. The world matrix is first shifted 3 units against the camera direction, which
		/// lifts the lines off the floor they lie on so the floor does not cover them. It is put
		/// back to identity at the end so later draws are not shifted.
		/// </summary>
		static void DrawNavigationLines()
		{
			if (!IsPathRendering)
				return;
			
			Render.SetMatrix(Matrix.CreateTranslation(-Camera.Dir * 3f));
			Render.ApplyChanges();

			if (nodeLines.Count > 0)
			{
				Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, nodeLines.ToArray(), 0, nodeLines.Count / 2);
				Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.PointList, nodeLines.ToArray(), 0, nodeLines.Count);
			}

			if (nodeLinkLines.Count > 0)
			{
				Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, nodeLinkLines.ToArray(), 0, nodeLinkLines.Count / 2);
				Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.PointList, nodeLinkLines.ToArray(), 0, nodeLinkLines.Count);
			}

			Render.BasicDraw(errorPoints.ToArray(), PrimitiveType.PointList, errorPoints.Count);

			Render.SetMatrix(Matrix.Identity);
		}

		/// <summary>
		/// Draws the player's current node in green, then works with the scene's second character.
		/// At most once per real-time tick it finds that character's node and recomputes lastPath
		/// from it to the given position. It draws the character's own automation path in yellow,
		/// 75 units up, and lastPath in a flashing red-blue, 100 units up, with cyan and orange
		/// dots at the first and last waypoints.
		/// </summary>
		static void DrawInsideNode(Vector3 position)
		{
			bool check = false;
			// Data.ElapsedRealTime(lastTime) > 0 holds only once the clock has moved since the
			// last recompute, which keeps the path search from running more than once within the
			// same time unit.
			if(Data.ElapsedRealTime(lastTime) > 0)
			{
				check = true;
				lastTime = Data.GetRealTime();
			}

			PathNode target = GameManager.Player.Scene.GetPathNode(position);
			DrawNode(Player.CollidePack.CurrentPathNode, Color.Green);
			
			if (DebugDrawSet == 2 && wileyNode != null)
				DrawNode(wileyNode, Color.Cyan);

			if (GameManager.Player.Scene.Characters.Count > 1)
			{
				Character wiley = GameManager.Player.Scene.Characters[1];
				Vector3 wileyPos = wiley.Position;

				if (check && target != null)
				{
					wileyNode = wiley.CollidePack.CurrentPathNode;

					if (wileyNode != null)
						GameIntelligence.GetTargetPath(ref lastPath, wileyPos, wileyNode, position, target, false);
				}

				if (wiley.AutomationManager.TargetPath != null)
				{
					DrawPath(wiley.AutomationManager.TargetPath, Color.Yellow, 75);
					DrawNode(wiley.AutomationManager.GetLastPathNode(), Color.Yellow);
				}

				if (target != null)
				{
					PathNodeCount = lastPath.Count;
					DrawPath(lastPath, wileyPos, position, ColorHelp.Mix(Color.Red, Color.Blue, (byte)200, GamePresentation.FlashPercent), 100);
					if (lastPath.Count > 0)
					{
						Render.BasicDrawPoint(lastPath[0].Position, 5f, Color.Cyan);
						Render.BasicDrawPoint(lastPath[lastPath.Count - 1].Position, 5f, Color.Orange);
					}
				}

				Render.BasicDrawPoint(FollowPoint, 20f, Color.Maroon);
				Render.BasicDrawLine(FollowLine, Color.Maroon);
			}
		}

		/// <summary>
		/// Draws a node as a fan of triangles, one from each edge to a common apex, raised 3 units
		/// and at alpha 180. The apex is the bound's center moved along the normal by its signed
		/// distance to the plane through the first edge's start, which puts it in the node's plane.
		/// The node must have at least one edge.
		/// </summary>
		private static void DrawNode(PathNode node, Color nodeColor)
		{
			if (node == null)
				return;

			Plane plane = new Plane(node.PlaneNormal, -Vector3.Dot(node.PlaneNormal, node.Lines[0].P1));

			Vector3 center = node.Bound.Center;
			center += -plane.Normal * MathGeo.SignedDistanceToPlane(plane, center);

			Vector3 offset = Vector3.Up * 3f;

			foreach (Line line in node.Lines)
			{
				VertexPositionColor[] array = new VertexPositionColor[3];
				Color color = ColorHelp.Alpha(nodeColor, 180);

				array[0] = new VertexPositionColor(line.P1 + offset, color);
				array[1] = new VertexPositionColor(line.P2 + offset, color);
				array[2] = new VertexPositionColor(center + offset, color);
				
				Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, array, 0, 1);
			}
		}
		
		/// <summary>
		/// Uses the path's first and last waypoints as its ends; an empty path draws nothing.
		/// </summary>
		static void DrawPath(List<Pathway> path, Color color, int upDist)
		{
			if (path.Count < 1)
				return;

			DrawPath(path, path[0].Position, path[path.Count - 1].Position, color, upDist);
		}

		/// <summary>
		/// Builds a line strip from start, through each waypoint raised by upDist, to target. With
		/// N waypoints that is N + 2 vertices and N + 1 segments, so an empty path still draws one
		/// straight segment. The cyan start and orange target are not raised.
		/// </summary>
		static void DrawPath(List<Pathway> path, Vector3 start, Vector3 target, Color color, int upDist)
		{
			List<VertexPositionColor> vertices = new List<VertexPositionColor>();
			Vector3 offset = Vector3.Up * upDist;

			vertices.Add(new VertexPositionColor(start, Color.Cyan));
			if (path.Count > 0)
			foreach (Pathway destination in path)
			{
					vertices.Add(new VertexPositionColor(destination.Position + offset, color));
			}
			vertices.Add(new VertexPositionColor(target, Color.Orange));

			Render.Device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, vertices.ToArray(), 0, vertices.Count - 1);
		}

		/// <summary>
		/// The scale matrix maps a layout that is GetScreenWidth wide and GameMenu.StandardHeight
		/// tall onto the real viewport, so text positions are given in that layout. Shown while
		/// Left Control and Left Alt are held.
		/// </summary>
		static void DrawSpecs()
		{
			float resX = GameManager.GetScreenWidth();
			ForegroundBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState, Matrix.CreateScale(Render.Device.Viewport.Width / resX, Render.Device.Viewport.Height / GameMenu.StandardHeight, 1f));

			ForegroundBatch.DrawString(TextFont.DebugFont, string.Format("FPS: {0}\nPing: {1}ms", GameManager.FrameRate, GameNetwork.AveragePing.ToString()), new Vector2(resX / 2f, 0), Color.Cyan);

			ForegroundBatch.End();
		}

		/// <summary>
		/// Draws the frame rate and ping on Ctrl+Alt even when debug is off. The full readout needs
		/// IsDebugEnabled and a nonzero DebugDrawSet, and the block of player stats and camera
		/// values appears only in game. All positions are in the same scaled layout DrawSpecs uses.
		/// </summary>
		public static void DrawDebugText()
		{
			if(GameManager.KeyDown(Keys.LeftControl) && GameManager.KeyDown(Keys.LeftAlt))
				DrawSpecs();
			
			if (DebugDrawSet == 0 || !IsDebugEnabled)
				return;

			SpriteFont font = TextFont.DebugFont;
			Character wiley = (GameManager.InGame) ? GameManager.Player.Scene.GetCharacter(ExGuyID) : null;
			// When the character ExGuyID is missing, the player takes its place so the lines below
			// never read from null. A flashing color further down marks this case.
			bool main = (wiley == null);
			if (main)
				wiley = Player;

			string lastCheck;
			
			float screenDeviceX = GameManager.GetScreenWidth();
			ForegroundBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.SaveState, Matrix.CreateScale(Render.Device.Viewport.Width / screenDeviceX, Render.Device.Viewport.Height / GameMenu.StandardHeight, 1f));
			
				Color timeColor = Color.Cyan;
				// The frame rate line turns red while Data.IsTimePaused is set.
				if (Data.IsTimePaused)
					timeColor = Color.Red;

				ForegroundBatch.DrawString(font, "FPS: " + GameManager.FrameRate + "/" + GameManager.targetFrameRate + " (" + AnimationControl.RenderSpeed + ")", new Vector2(350, 0), timeColor);
				ForegroundBatch.DrawString(font, string.Format("P1 PosA: {0}", FloatTestA), new Vector2(5f, 300f), Color.Black);
				ForegroundBatch.DrawString(font, string.Format("P1 PosB: {0}", FloatTestB), new Vector2(5f, 320f), Color.DarkGray);

				ForegroundBatch.DrawString(font, string.Format("Vol: {0} TextItems {1} Participants: {2} --- {3} ", "Blank", GamePresentation.TextItems.Count, GameNetwork.LobbyRules.Participants, 0), new Vector2(5f, 340f), Color.Orange);
				
				ForegroundBatch.DrawString(font, string.Format(" P1: (Health: {2}/{3} GP {0}) P2: (GP {1})", (int)Player.Status.Gp, (wiley == null ? -1 : (int)wiley.Status.Gp), (int)Player.Status.Hp, (int)Player.Status.Health), new Vector2(5f, 130f), Color.Orange);
				ForegroundBatch.DrawString(font, string.Format("PathNodeCount {0} Path Generation {1}ms \n Total Scene Load {2}ms OtherLoadTime {3}ms", PathNodeCount, GenerationTime, LevelLoadTime, ExLoadTime), new Vector2(5f, 150f), Color.Lavender);

				ForegroundBatch.DrawString(font, string.Format("ChangesPerSec {2} Analog: X{0} Y{1}", GameManager.Player.Character.Control.Analog.X, GameManager.Player.Character.Control.Analog.Y, ChangesPerSec), new Vector2(5f, 180f), (IsNetControlChanged) ? Color.DarkViolet : Color.Lavender);
				ForegroundBatch.DrawString(font, "Bytes/s (-32) per Peer: " + BytePerSec.ToString(), new Vector2(5f, 200f), Color.Cyan);

				if (GameManager.InGame)
				{
					StatusPack status = Player.Status;
					ForegroundBatch.DrawString(font, string.Format("Speed Adjust: Light {0}/ Standard {1}/ Strong {2}", LightAttackSpeedAdjust, StandardAttackSpeedAdjust, StrongAttackSpeedAdjust), new Vector2(screenDeviceX - 300f, 400f), Color.OrangeRed);

					Color strikePowerColor = Color.OrangeRed;
					// Lime wins over pink when both characters are attacking, since the second
					// character is checked last.
					if (Player.AttackManager.IsAttacking)
						strikePowerColor = Color.Pink;

					if (wiley.AttackManager.IsAttacking)
						strikePowerColor = Color.Lime;

					ForegroundBatch.DrawString(font, string.Format("[1] Strike Power {0}", status.AttackPower), new Vector2(screenDeviceX - 300f, 420), strikePowerColor);
					ForegroundBatch.DrawString(font, string.Format("[2] Strike Speed {0}", status.AttackSpeed), new Vector2(screenDeviceX - 300f, 440f), Color.OrangeRed);
					ForegroundBatch.DrawString(font, string.Format("[3] Agility {0}", status.Agility), new Vector2(screenDeviceX - 300f, 460f), Color.LightBlue);
					ForegroundBatch.DrawString(font, string.Format("[4] Jumping {0}", status.JumpHeight), new Vector2(screenDeviceX - 300f, 480f), Color.LightBlue);
					ForegroundBatch.DrawString(font, string.Format("[5] Running {0}", status.MoveSpeed), new Vector2(screenDeviceX - 300f, 500f), Color.Gold);

					ForegroundBatch.DrawString(font, string.Format("Handedness {0}", Player.Handeness), new Vector2(screenDeviceX - 300f, 520f), Color.AntiqueWhite);

					ForegroundBatch.DrawString(font, string.Format("Accuracy {0:0} {1}/{2}", Player.Log.Accuracy * 100f, Player.Log.SuccessfulAttacks, Player.Log.AttacksAttempted), new Vector2(screenDeviceX - 300f, 580f), Color.Violet);
					ForegroundBatch.DrawString(font, string.Format("Damage Given {0:0} Taken {1:0}", Player.Log.TotalDamageGiven, Player.Log.TotalDamageReceived), new Vector2(screenDeviceX - 300f, 600f), Color.Violet);

					ForegroundBatch.DrawString(font, string.Format("IsBlocking {0} LastAttackBlocked {1}", Player.DamageManager.IsBlocking, Player.DamageManager.WasLastAttackBlocked), new Vector2(screenDeviceX - 300f, 620f), Color.Violet);

					lastCheck = string.Format("{0},[{1}]", CameraDistance.ToString(), GameCamera.CameraDistance.ToString());
					ForegroundBatch.DrawString(font, lastCheck, new Vector2(screenDeviceX - font.MeasureString(lastCheck).X, (0)), Color.Brown);

					lastCheck = string.Format("p: {0} y: {1} r: {2}", Camera.Pitch, Camera.Yaw, Camera.Roll);
					ForegroundBatch.DrawString(font, lastCheck, new Vector2(screenDeviceX - font.MeasureString(lastCheck).X, (20)), Color.Magenta);

					ForegroundBatch.DrawString(font, "Test Value: " + TestValue.ToString(), new Vector2(screenDeviceX - 200f, 80f), Color.Magenta);
					ForegroundBatch.DrawString(font, "SceneID: " + GameScene.Scenes.IndexOf(Player.Scene) + " " + Player.Scene.Tag + "Map:" + Player.Scene.Map, new Vector2(screenDeviceX - 200f, 120f), Color.Green);
					ForegroundBatch.DrawString(font, "CamRight: " + Camera.Right, new Vector2(screenDeviceX - 200f, 100f), Color.Brown);
					
					ForegroundBatch.DrawString(font, "Last Animation Time:" + GameManager.Player.Character.AnimationManager.LastCycleLength.ToString(), new Vector2(screenDeviceX - 200f, 140f), Color.Thistle);
					ForegroundBatch.DrawString(font, "Test Vector:" + TestVector.ToString(), new Vector2(screenDeviceX - 200f, 160f), Color.Azure);
					ForegroundBatch.DrawString(font, "Collision Checks: " + CollisionChecks, new Vector2(screenDeviceX - 200f, 180f), Color.Azure);
					if (Player.EventManager.EventInstructionAct != null)
						ForegroundBatch.DrawString(font, String.Format("ActCourse: {0} PendingCourse: {1}", Player.EventManager.EventInstructionAct.Course, Player.EventManager.EventInstructionAct.PendingCourse), new Vector2(screenDeviceX - 200f, 180f), Color.Azure);
					
					if (!main && wiley.EventManager.EventInstructionAct != null)
						ForegroundBatch.DrawString(font, String.Format("ActCourse: {0} PendingCourse: {1}", wiley.EventManager.EventInstructionAct.Course, wiley.EventManager.EventInstructionAct.PendingCourse), new Vector2(screenDeviceX - 200f, 200f), Color.Blue);


					lastCheck = KeyboardMode.ToString();
					ForegroundBatch.DrawString(font, lastCheck, new Vector2(screenDeviceX - font.MeasureString(lastCheck).X, 40f), Color.Honeydew);

					lastCheck = (KeyboardMode == ControlMode.Camera) ? Camera.Position.ToString() : GameManager.Player.Character.Position.ToString();
					ForegroundBatch.DrawString(font, lastCheck, new Vector2(screenDeviceX - font.MeasureString(lastCheck).X, 60f), Color.LightCoral);

					if(DebugDrawSet == 2)
						ForegroundBatch.DrawString(font, "Scene Entities : " + GameManager.Player.Scene.Characters.Count.ToString() + " Drawn: " + CharactersDrawn.ToString(), new Vector2(15, 550f), Color.Cyan);
				}

				// NetPhase moving backward counts as a blink, and the stored value is updated
				// right away so the blink lasts only one frame.
				bool isBlink = (lastNetPhase > NetPhase);
				lastNetPhase = NetPhase;
				ForegroundBatch.DrawString(font, dotTest.ToString(), new Vector2(5f, 480f), (isBlink) ? Color.Black : Color.White);

				// These automation commands are nullable, and "null" is shown when they have no
				// value.
				string movementCommand = wiley.AutomationManager.MovementCommand.HasValue ? wiley.AutomationManager.MovementCommand.ToString() : "null",
						actionCommand = wiley.AutomationManager.ActionCommand.HasValue ? wiley.AutomationManager.ActionCommand.ToString() : "null";

				ForegroundBatch.DrawString(font, String.Format("Player[0] TargetedCount {0} TouchingClimbWall: {1} AutoMationActive {2}", PlayerTargetedCount, Player.CollidePack.IsTouchingClimbWall, Player.AutomationManager.IsActive), new Vector2(5f, 350f), Color.PeachPuff);
				ForegroundBatch.DrawString(font, string.Format("Player[{0}] MoveCommand: {1} ActionCommand - {2} AttackType - {3} HasTargetDir: {4} Mode:{5} BDown: {6}", ExGuyID, movementCommand, actionCommand, wiley.AutomationManager.CommandAttackType, wiley.AutomationManager.TargetDirection.HasValue, wiley.Mode, wiley.Control.B.IsDown), new Vector2(5, 370f), (main) ? ColorHelp.Mix(Color.Yellow, Color.Red, GamePresentation.FlashPercent) : Color.Yellow);


				ForegroundBatch.DrawString(font, String.Format("Player OnGround{2} Velocity : {0} TV: {1}", Player.Velocity, Player.TrueVelocity, Player.OnGround), new Vector2(5, 390f), Color.White);
				
				ForegroundBatch.DrawString(font, String.Format("NetStatus: {0}", GameNetwork.NetStatus), new Vector2(5f, 570f), Color.Cyan);
				if (GameNetwork.NetSession != null)
				{
					// Cyan while RoundTripLatency is zero or below, lime green once it is
					// positive.
					ForegroundBatch.DrawString(font, String.Format("NetSession State: {0}", GameNetwork.NetSession.SessionState.ToString()), new Vector2(5f, 585f), (RoundTripLatency <= 0 ? Color.Cyan : Color.LimeGreen));
					ForegroundBatch.DrawString(font, String.Format("[{1}] AllGamers: {0} Rooms {2}", GameNetwork.NetSession.AllGamers.Count.ToString(), (GameNetwork.NetSession.IsHost ? "Hosting" : "Client"), GameMenu.OnlineLobbyMenu.Rooms.Count), new Vector2(5f, 600f), Color.LimeGreen);
					// Reads LocalGamers[0], so the session is expected to hold at least one local
					// gamer.
					ForegroundBatch.DrawString(font, String.Format("[Ready] {0} [AllReady] {1}", GameNetwork.NetSession.LocalGamers[0].IsReady, GameNetwork.NetSession.IsEveryoneReady), new Vector2(5f, 620f), Color.DarkGreen);
					ForegroundBatch.DrawString(font, String.Format("[Ping] {0}", GameNetwork.AveragePing.ToString()), new Vector2(5f, 640f), Color.Blue);
					ForegroundBatch.DrawString(font, String.Format("[BytesOut] {0} [BytesIn] {1}", GameNetwork.NetSession.BytesPerSecondSent.ToString(), GameNetwork.NetSession.BytesPerSecondReceived.ToString()), new Vector2(5f, 660f), Color.BlueViolet);
					ForegroundBatch.DrawString(font, String.Format("[Time] {0}", (int)Data.ManualTime), new Vector2(5f, 640f), Color.Orange);
				}

			ForegroundBatch.End();
		}

		/// <summary>
		/// Draws each polygon's first-triangle normal as a 50-unit yellow line, then collects the
		/// three edges of every floor triangle. Edges that match another collected edge are shared
		/// by two floor triangles and are dropped. What remains borders the walkable surface and is
		/// drawn in flashing orange and red. It runs only when path rendering is off.
		/// </summary>
		static void DrawLedges()
		{
			if (IsPathRendering)
				return;

			List<Line> lines = new List<Line>();
			
			foreach (LevelPolygon polygon in Player.Scene.Level.Polygons)
			{
				Triangle triangle = polygon.GetTriangle(0);
				Vector3 normal = triangle.GetNormal();
				
				Render.BasicDrawLine(triangle.Center, triangle.Center + (normal * 50f), Color.Yellow);
				
				if (GameCollision.GetIsFloor(normal))
				{
					Line[] lineList = new Line[3];
					lineList[0] = new Line(triangle.P1, triangle.P2);
					lineList[1] = new Line(triangle.P2, triangle.P3);
					lineList[2] = new Line(triangle.P3, triangle.P1);

					for (int i = 0; i < 3; i++)
						lines.Add(lineList[i]);
				}
			}

			bool[] sameLines = new bool[lines.Count];
			for (int a = 0; a < lines.Count; a++)
			{
				for (int b = 0; b < lines.Count; b++)
				{
					if (a != b)
					{
						if (lines[a].SameLine(lines[b]))
						{
							sameLines[a] = true;
							sameLines[b] = true;
						}
					}
				}
			}

			// sameLines is indexed by the original positions, while each RemoveAt shifts the later
			// lines left, so removeCount makes up the difference. Example: with flags at 1 and 3,
			// RemoveAt(1) runs and then RemoveAt(3 - 1 = 2), which holds what was index 3.
			int counter = 0;
			int removeCount = 0;
			for (; counter < sameLines.Length; counter++)
			{
				if (sameLines[counter])
				{
					lines.RemoveAt(counter - removeCount);
					removeCount++;
				}
			}

			foreach (Line line in lines)
			{
				Render.BasicDrawLine(line.P1, line.P2, ColorHelp.Mix(Color.Orange, Color.Red, GamePresentation.FlashPercent));
			}
		}

		/// <summary>
		/// Draws the scene's debug lines: the navigation mesh, or the level's ledges when path
		/// rendering is off.
		/// </summary>
		public static void RenderDebugScene()
		{
			if (DebugDrawSet == 0 || !IsDebugEnabled)
				return;

			DrawNavigationLines();
			DrawLedges();
		}

		/// <summary>
		/// Needs both a nonzero DebugDrawSet and IsDebugEnabled. It draws the node overlay at the
		/// player, a lime path 20 units up from the player to the closest character, and a 300-unit
		/// steel-blue line along the player's climb-pole direction.
		/// </summary>
		public static void RenderGeneralDebugScene()
		{
			if (DebugDrawSet == 0)
				return;

			if (!IsDebugEnabled)
				return;

			DrawInsideNode(Player.Position);

			GameIntelligence.SetClosestCharacter(closestCharacters, Player, GameManager.Player.Scene.Characters, false, true);
			if (closestCharacters.Count > 0)
			{
				List<Pathway> path = new List<Pathway>();
				// A fresh list is used here, so this path does not touch lastPath.
				GameIntelligence.GetTargetPath(ref path, Player.Position, Player.CollidePack.CurrentPathNode, closestCharacters[0].Position, closestCharacters[0].CollidePack.CurrentPathNode, false);
				DrawPath(path, Player.Position, closestCharacters[0].Position, Color.Lime, 20);
			}

			Render.BasicDrawLine(new Line(Player.Position, Player.Position + (Player.CollidePack.ClimbPoleDirection * 300f)), Color.SteelBlue);
		}

		/// <summary>
		/// Only when inside is true, it collects for each barrier segment the nearest point to pos,
		/// with the segment flattened to pos's height. When the segment's starting point is open
		/// and pos lies within the segment, that segment's two vertices in verts (indices 2i and 2i
		/// + 1) are pushed 75 units sideways and turned orange. verts must hold two entries per
		/// segment. When inside is false, the list comes back empty.
		/// </summary>
		private static List<Vector3> GetBarrierPoints(bool inside, ViewBarrier barrier, Vector3 center, Vector3 pos, VertexPositionColor[] verts)
		{
			List<Vector3> points = new List<Vector3>();

			if (inside)
			{
				for (int i = 0; i < barrier.Points.Count - 1; i++)
				{
					Line line = barrier.GetLine(i);
					line.P1.Y = pos.Y;
					line.P2.Y = pos.Y;

					Vector3 nPoint = line.NearestPoint(pos);
					points.Add(nPoint);

					if (barrier.Points[i].IsOpen && MathGeo.IsPointInLineSegement(line, pos))
					{
						// Crossing Up with the segment's flattened direction gives a horizontal
						// perpendicular. It is flipped when it points toward center, so the push
						// always goes away from the barrier's center.
						Vector3 spreadDirection = Vector3.Cross(Vector3.Up, Data.Normalize((line.P2 - line.P1) * new Vector3(1,0,1)));
						if (Vector3.Dot(spreadDirection, center - nPoint) > 0)
							spreadDirection = -spreadDirection;

						verts[i * 2].Position += spreadDirection * 75f;
						verts[i * 2 + 1].Position += spreadDirection * 75f;
						verts[i * 2].Color = Color.Orange;
						verts[i * 2 + 1].Color = Color.Orange;
					}
				}
			}

			return points;
		}

		public static void DrawLevelOutline(Vulpine.Level.Level level)
		{

		}

		/// <summary>
		/// Draws two screen-wide quads of the Snow texture whose texture coordinates scroll a
		/// little on each call. Wrap addressing repeats the texture beyond 0 to 1, so one quad
		/// tiles it 30 times. The offsets are reset to 0 once they pass -2; with wrapping, a
		/// whole-tile shift looks the same. The second layer scrolls mirrored in X and three times
		/// faster in Y, and tiles 30 / 1.5 = 20 times, so its flakes appear larger. Outside
		/// gameplay the layers are drawn at alpha 0.6.
		/// </summary>
		public static void DrawSnow()
		{
			Render.Device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
			Render.Device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

			int halfWidth = (int)GameManager.GetScreenWidth() / 2;
			float points = 30f;

			snowMove.X -= 0.01f;
			snowMove.Y -= 0.02f;
			while (snowMove.X < -2f)
				snowMove.X = 0f;
			while (snowMove.Y < -2f)
				snowMove.Y = 0f;


			for (int i = 0; i < 2; i++)
			{
				Vector2 move = snowMove;
				if (i == 1)
				{
					move.X *= -1f;
					move.Y *= 3f;
					points /= 1.5f;
				}

				Vertex[] verts = new Vertex[4];
				verts[0] = new Vertex(new Vector3(-halfWidth, -halfWidth, 0f), Vector3.Zero, new Vector2(0f, 0f) - move);
				verts[1] = new Vertex(new Vector3(-halfWidth, +halfWidth, 0f), Vector3.Zero, new Vector2(0f, 1f * points) - move);
				verts[2] = new Vertex(new Vector3(+halfWidth, -halfWidth, 0f), Vector3.Zero, new Vector2(1f * points, 0f) - move);
				verts[3] = new Vertex(new Vector3(+halfWidth, +halfWidth, 0f), Vector3.Zero, new Vector2(1f * points, 1f * points) - move);

				for (int j = 0; j < 4; j++)
				{
					verts[j].Light = Color.White;
					verts[j].Shadow = Color.Blue;
					if (!GameManager.InGame)
						verts[j].Alphaf = 0.6f;
				}
				Render.DrawQuickPoly(Main.Textures["Snow"].Texture, verts);
			}
		}

		#endregion




		public static float PacketsPerSecond
		{
			get
			{
				return 0;
			}
		}

		public static float BytesPerSecond
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Read again on every access, so it always follows the main player's current character.
		/// </summary>
		private static Character Player
		{
			get
			{
				return GameManager.Player.Character;
			}
		}

		private static GraphicsDevice Device
		{
			get
			{
				return Render.Device;
			}
		}

		private static Camera Camera
		{
			get
			{
				return GameCamera.Camera;
			}
		}

		public static void CheckUpdatedCode()
		{
			

		}

		/// <summary>
		/// Attack types not listed fall through to 1, meaning no change.
		/// </summary>
		public static float GetAttackSpeedAdjustment(AttackType type)
		{
			switch (type)
			{
				case AttackType.LightSwing: return LightAttackSpeedAdjust;
				case AttackType.Swing: return StandardAttackSpeedAdjust;
				case AttackType.StrongSwing: return StrongAttackSpeedAdjust;
			}

			return 1f;
		}

		#region Network

		public static void RecordNetLog(bool fulltest)
		{
		}

		/// <summary>
		/// Compared by DrawDebugText with its previous value to make the blink.
		/// </summary>
		public static int NetPhase = 0;

		public static float PacketLoss = 0;
		public static int RoundTripLatency = 0;

		#endregion
		
		/// <summary>
		/// Uses a light range of 0.5 to 1.
		/// </summary>
		public static void SetSkyColor(bool darkSky)
		{
			SetSkyColor(darkSky, 0.5f, 1f);
		}

		/// <summary>
		/// Sets the bright sky first and overwrites both colors for a dark sky. The sky box is
		/// always set to black, and the light range is passed on to Render.SetLightRange.
		/// </summary>
		public static void SetSkyColor(bool darkSky, float lightMin, float lightMax)
		{
			GameDraw.SkyColorA = ColorHelp.Alpha(new ColorSet(Color.CornflowerBlue, new Color(200,200,200)), 180);
			GameDraw.SkyColorB = new ColorSet(Color.Blue, Color.White);

			GameDraw.SetSkyBoxColor(Color.Black);

			if (darkSky)
			{
				GameDraw.SkyColorA = ColorHelp.Alpha(new ColorSet(Color.Black, new Color(50, 50, 50)), 180);
				GameDraw.SkyColorB = new ColorSet(Color.Black, Color.CornflowerBlue);
			}

			Render.SetLightRange(lightMin, lightMax);
		}

		/// <summary>
		/// colorA gets the same alpha of 180 as the preset skies.
		/// </summary>
		public static void SetSkyColor(ColorSet colorA, ColorSet colorB, float lightMin, float lightMax)
		{
			GameDraw.SkyColorA = ColorHelp.Alpha(colorA, 180);
			GameDraw.SkyColorB = colorB;

			GameDraw.SetSkyBoxColor(Color.Black);

			Render.SetLightRange(lightMin, lightMax);
		}

		/// <summary>
		/// With at least two characters, returns index 0 unless that is the player, and otherwise
		/// index 1. Returns null when the scene holds fewer than two characters.
		/// </summary>
		public static Character GetOtherCharacter()
		{
			if(Player.Scene.Characters.Count > 1)
			{
				if(Player.Scene.Characters[0] != Player)
				{
					return Player.Scene.Characters[0];
				}
				else
				{
					return Player.Scene.Characters[1];
				}
			}
			return null;
		}

		/// <summary>
		/// Gives the new player manager the scene character whose index equals the PlayerIndex
		/// number, for example PlayerIndex.Two takes index 1. With no such character, the manager
		/// gets no character and no interface is loaded.
		/// </summary>
		public static void AddPlayer(Microsoft.Xna.Framework.PlayerIndex index)
		{
			var gameManager = GameManager.AddPlayer(index);

			Character character = null;
			if ((int)index < GameManager.Player.Scene.Characters.Count)
			{
				character = Player.Scene.Characters[(int)index];
			}

			if (character != null)
			{
				gameManager.Character = character;
				GameInterface.LoadInterface(gameManager);
			}
		}

		/// <summary>
		/// Only while the camera is locked, sets the camera CameraDistance back along its direction
		/// from the followed point. For example, with the default 3000 it sits 3000 units behind.
		/// That point is the player's drawn position, or the second character's drawn position when
		/// IsCameraSwitched is set. With no second character, the switched camera falls back to the
		/// player's Position rather than PositionDrawn.
		/// </summary>
		public static void UpdateDebugCamera()
		{
			if (GameManager.CameraLocked)
			{
				Vector3 secondPos = GameManager.Player.Character.Position;

				if (GameManager.Player.Scene != null)
					if (GameManager.Player.Scene.Characters.Count > 1)
						secondPos = GameManager.Player.Scene.Characters[1].PositionDrawn;

				Vector3 point = (IsCameraSwitched) ? secondPos : GameManager.Player.Character.PositionDrawn;

				GameCamera.Camera.Position = point - (GameCamera.Camera.Dir * CameraDistance);
			}
		}
		
		/// <summary>
		/// Gives the latest attacker, if it is a Character, health equal to the damage dealt. An
		/// attacker already at 0 Hp instead stores three times the damage in Sp. Once that would
		/// pass Spirit, Sp is capped and Hp comes back as the total / 3. Example: Sp 40, Spirit 50,
		/// damage 5 gives 55, so Sp becomes 50 and Hp 18.33. With damage 2, Sp becomes 46 and Hp
		/// stays 0.
		/// </summary>
		public static void Predation(DamageManager manager, float damage)
		{
			if (manager.LatestAttacker == null)
				return;
			
			if (manager.LatestAttacker is Character)
			{
				Character attacker = (Character)manager.LatestAttacker;
				if(attacker.Status.Hp == 0)
				{
					float steal = attacker.Status.Sp + (damage * 3f);
					if (steal > attacker.Status.Spirit)
					{
						attacker.Status.Sp = attacker.Status.Spirit;
						attacker.Status.Hp = steal / 3f;
					}
					else
						attacker.Status.Sp = steal;
					
					return;
				}

				attacker.Status.Hp += damage;
			}
		}
		
		public static void HostGame()
		{
		}

		public static void JoinGame()
		{
		}

		/// <summary>
		/// Loads the scene through adventure mode, stops the music and records the load time. It
		/// then adds an AI character at the player's position and places five weapons around the
		/// player. The crate and the log are also added to the scene's geometry, with their mesh
		/// polygons, before the scene is updated and the interface is loaded. The scene is read
		/// from GameScene.Scenes[0].
		/// </summary>
		public static void StartDebugScenario()
		{
			int mark = Data.GetRealTime();
			GameSession.Adventure.StartAdventureMode("ITN/Scene2", false);
			
			GameSound.StopMusic(false);
			GameSound.UpdateAudio();

			Scene scene = GameScene.Scenes[0];
			LevelLoadTime = Data.ElapsedRealTime(mark);

			//Add Wiley
			Character wilson = GameScene.AddCharacter(scene, "Wiley.chr", ControlType.AI, Player.Position, AnimationSet.Felix, AttackSet.Wiley, StatSet.Felix);
			// Moving the AI character to index 1 is what lets code that reads Characters[1] find
			// it, such as DrawInsideNode and UpdateDebugCamera. Insert(1, …) needs the scene to
			// still hold at least one character after the Remove.
			scene.Characters.Remove(wilson);
			scene.Characters.Insert(1, wilson);

			wilson.MatchInfo.TeamID = -1;
			wilson.Name = "Wiley";

			//Add a bunch of weapons
			Weapon crate = GameStats.LoadWeapon("Crate");
			Weapon boulder = GameStats.LoadWeapon("Boulder");
			Weapon wood = GameStats.LoadWeapon("Short Log");

			scene.AddWeapon(crate, Player.Position + Vector3.Left * 500f);
			scene.AddWeapon(wood, Player.Position + Vector3.Right * 500f);
			scene.AddWeapon(boulder, Player.Position + Vector3.Left * 300f);
			scene.AddWeapon(GameStats.LoadWeapon("Twig"), Player.Position + Vector3.Up * 1000f);
			scene.AddWeapon(GameStats.LoadWeapon("Rock"), Player.Position + new Vector3(500f, 1000f, 0));

			scene.Geometry.Add(new SceneGeometry(crate.Mesh.Polygons, crate, false));
			scene.Geometry.Add(new SceneGeometry(wood.Mesh.Polygons, wood, false));

			GameScene.UpdateScene(scene);
			GameInterface.LoadInterface(GameManager.Player);
		}

		private static GameManager Game
		{
			get
			{
				return Program.Game;
			}
		}

		private static bool KeyPressed(Keys key)
		{
			return GameManager.KeyPressed(key);
		}

		private static bool IsKeyDown(Keys key)
		{
			return GameManager.KeyDown(key);
		}

		/// <summary>
		/// Alt+Enter toggles full screen and applies it at once; F5, F1 and F3 switch to 800x600,
		/// 1280x720 and 1440x900.
		/// </summary>
		public static void UpdateResizeInput()
		{
			if (IsKeyDown(Keys.LeftAlt) && KeyPressed(Keys.Enter))
			{
				var manager = Program.Game.GraphicsDeviceManager;
				manager.IsFullScreen = !manager.IsFullScreen;
				manager.ApplyChanges();
			}

			if (KeyPressed(Keys.F5)) //800x600
			{
				Game.ChangeResolution(800, 600);
			}

			if (KeyPressed(Keys.F1))
			{
				Game.ChangeResolution(1280, 720);
			}

			if (KeyPressed(Keys.F3)) //1440x900
			{
				Game.ChangeResolution(1440, 900);
			}
		}

		/// <summary>
		/// Called each frame with debug on, after the keyboard is read. The code binds no debug
		/// key other than the resolution keys of UpdateResizeInput, so nothing is done here.
		/// </summary>
		public static void UpdateInput()
		{
		}

	}
}
