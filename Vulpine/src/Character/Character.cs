/*
 * A limb-built character entity: it keeps state, mode and process with timestamps, its facing and
 * turned status, the held object and layered draw groups of limbs. Initialize rebuilds the
 * managers and limbs, then FixDrawGroups turns the saved limb IDs back into group lists.
 * UpdateMatrix animates and places every limb in draw order, sets Bound and rebuilds the index
 * arrays when isIndicesListUpdated is false. ChangeTurn and the TurnedLayers and LayerOrder
 * setters clear that flag. GetDrawOrder reuses one list for every call, and the static swapped and
 * layers buffers are shared by all characters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Vulpine.Entity;
using Vulpine.Level;
using Vulpine.Input;
using Vulpine.Animation;

namespace Vulpine.Character {
	[Serializable]public class Character : Entity.Entity {
		private Direct direct;
		private bool turned;
		[ContentSerializerIgnore] public Vector3 TargetMoveForce;
		private CharacterMode mode;
		private CharacterState state;
		private CharacterProcess process;
		private CharacterMode previousMode;
		private bool isDiving;
		private bool isDead;
		[ContentSerializerIgnore] public CharacterClimbMode ClimbMode;
		[ContentSerializerIgnore] public bool JumpOn;
		[ContentSerializerIgnore] public bool IsFlying;
		[ContentSerializerIgnore] public bool IsPickupReady;
		[ContentSerializerIgnore] public bool IsFainted;
		[ContentSerializerIgnore] public bool IsGroundAttackReady;
		[ContentSerializerIgnore] public bool IsRecoveryRoll;
		[ContentSerializerIgnore] public bool IsDisabled;
		[ContentSerializerIgnore] public bool IsDisarmed;
		[ContentSerializerIgnore] public Vector3 TargetDestination;
		[ContentSerializerIgnore] public int JumpReleaseTimeStamp;
		[ContentSerializerIgnore] public int ClimbDisabledTimeStamp;
		[ContentSerializerIgnore] public int ProcessTimeStamp;
		[ContentSerializerIgnore] public int ModeChangeTimeStamp;
		[ContentSerializerIgnore] public int StateChangeTimeStamp;
		[ContentSerializerIgnore] public float PauseTimer;
		[ContentSerializerIgnore] public float WetPercent;
		[ContentSerializerIgnore] public int? VelocityLockEndTime;
		[ContentSerializerIgnore] public int? ProcessExpirationTime;
		private CharacterAnimation animationID;
		[ContentSerializerIgnore] public AnimationControl AnimationManager;
		[ContentSerializerIgnore] public AttackManager AttackManager;
		[ContentSerializerIgnore] public DamageManager DamageManager;
		[ContentSerializerIgnore] public EventManager EventManager;
		[ContentSerializerIgnore] public Dictionary<int, Attack> AttackSet;
		[ContentSerializerIgnore] public Dictionary<int, Technique> TechniqueSet;
		[ContentSerializerIgnore] public Dictionary<int, AnimationInfo> AnimationSet;
		[ContentSerializerIgnore] public CharacterLandStyle LandingStyle;
		[ContentSerializerIgnore] public CharacterFallStyle FallStyle;
		[ContentSerializerIgnore] public AutomationManager AutomationManager;
		[ContentSerializerIgnore] public ControlType ControlType;
		[ContentSerializerIgnore] public Controller Control;
		[ContentSerializerIgnore] public StatusPack Status;
		[ContentSerializerIgnore] public MatchInfo MatchInfo;
		[ContentSerializerIgnore] public GameLog Log;
		[ContentSerializerIgnore] public BotInfo BotInfo;
		[ContentSerializerIgnore] public List<EntityEventTicket> EventTickets;
		[ContentSerializerIgnore] public LevelPortal IdlePortal;
		public Handedness Handeness;
		private bool isCarrying;
		[ContentSerializerIgnore] public object HoldingObject;
		[ContentSerializerIgnore] public CharacterCommand LastCommand;
		[ContentSerializerIgnore] public double LastCommandTimeStamp;
		[ContentSerializerIgnore] public bool InFrustum;
		/// <summary>
		/// Cleared whenever the draw groups or layer order change; UpdateMatrix then rebuilds the
		/// draw order and the three index arrays once and sets it again.
		/// </summary>
		internal bool isIndicesListUpdated;
		internal bool isVertexCollectionUpdated;
		/// <summary>
		/// Caches the list GetDrawOrder returns, which is the shared buildDrawOrder, so any later
		/// GetDrawOrder call also changes what this field holds.
		/// </summary>
		List<Limb> drawOrder;
		[ContentSerializer] ColorSet colorScheme1;
		[ContentSerializer] ColorSet colorScheme2;
		[ContentSerializer] ColorSet colorScheme3;
		[ContentSerializer] ColorSet colorScheme4;
		CharacterLayerOrder layerOrder;
		[ContentSerializer] List<CharacterLayer> turnedLayers;
		public CharacterBoneList Limbs;
		public Vertex[] LocalVertList;
		[ContentSerializerIgnore] public bool IsHidden;
		[ContentSerializerIgnore] public float MasterAlpha;
		[ContentSerializerIgnore] public int InitialHeight;
		[ContentSerializerIgnore] public int RootIndexCount;
		[ContentSerializerIgnore] public int StencilIndexCount;
		[ContentSerializerIgnore] public int LimbIndexCount;
		/// <summary>
		/// The number of CharacterLayer groups; SetArrangedDrawOrder always yields this many group
		/// indices for the known layer orders.
		/// </summary>
		public static readonly int GroupCount = 10;
		public Matrix RotationMatrix = Matrix.Identity;
		/// <summary>
		/// Shared by every character and sized for at most 100 limbs; SwapPairs uses it to mark
		/// limbs whose pair was already swapped.
		/// </summary>
		static bool[] swapped = new bool[100];
		/// <summary>
		/// Multiplies the size of LocalVertList beyond the four vertices per limb that are filled.
		/// </summary>
		public static int multi = 1;
		/// <summary>
		/// These start with one entry and are replaced by BuildVertexIndex only when a longer array
		/// is needed, so their length can exceed the matching count fields.
		/// </summary>
		internal short[] rootStencilIndices = new short[1];
		internal short[] stencilIndices = new short[1];
		internal short[] limbIndices = new short[1];
		/// <summary>
		/// Each starts as GroupCount null entries; FixDrawGroups replaces them with lists built
		/// from the saved ID lists below.
		/// </summary>
		[ContentSerializerIgnore] internal List<List<Limb>> frontDrawGroups = new List<List<Limb>>(new List<Limb>[Character.GroupCount]);
		[ContentSerializerIgnore] internal List<List<Limb>> backDrawGroups = new List<List<Limb>>(new List<Limb>[Character.GroupCount]);
		/// <summary>
		/// Saved limb indices per group; FixDrawGroups resolves them against Limbs.
		/// </summary>
		public List<List<int>> frontDrawGroupsIDs = new List<List<int>>(new List<int>[Character.GroupCount]);
		public List<List<int>> backDrawGroupsIDs = new List<List<int>>(new List<int>[Character.GroupCount]);
		/// <summary>
		/// Reused buffers so that drawing and index building do not allocate each frame.
		/// </summary>
		List<int> buildOrder = new List<int>(GroupCount);
		List<Limb> buildDrawOrder = new List<Limb>(80);
		List<Limb> stencilLimbs = new List<Limb>();
		List<Limb> rootLimbs = new List<Limb>();
		List<Limb> renderLimbs = new List<Limb>();
		public Character() {
			Limbs = new CharacterBoneList(this);
			InitializeClasses();
		}
        private CharacterEventHandler died;
		/// <summary>
		/// Add and remove are synchronized on the instance, so handlers can be attached from
		/// several threads.
		/// </summary>
		public event CharacterEventHandler Died {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                died += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                died -= value;
            }
		}

        /// <summary>
        /// Logs the death before raising Died, so handlers see it already recorded.
        /// </summary>
        protected virtual void OnDeath() {
			GameLog.DeathEvent(this);
			if (died != null) {
				died(this);
			}
		}

		[ContentSerializerIgnore] public bool IsDead {
			get { return isDead; }
			// OnDeath runs only on a change from false to true; setting true twice raises Died
			// once, and setting false raises nothing.
			set {
				if(value != isDead) {
					isDead = value;
					if(value) OnDeath();
				}
			}
		}
		public Direct OppositeDirect {
			get { return direct == Direct.Left ? Direct.Right : Direct.Left;}
		}
		[ContentSerializerIgnore] public Direct Direct {
			get { return direct; }
			// Any differing value flips the facing through ChangeDirect, so the stored value
			// becomes OppositeDirect of the old one rather than the value given.
			set { if(direct != value) ChangeDirect(); }
		}
		public Vector3 MatrixForward {
			get { return Direct == Direct.Right ?  Matrix.Right : Matrix.Left; }
		}
		[ContentSerializerIgnore] public bool Turn {
			get { return turned; }
			set { if(turned != value) ChangeTurn(); }
		}
		public float LocalRoll {
			get {
				float roll = Roll;
				// Facing left, the roll is negated and passed through Data.GetLockedDegree, so it
				// is read as if facing right.
				if(direct == Direct.Left)roll = Data.GetLockedDegree(-roll);
				return roll;
			}
		}
		public float LocalYaw {
			get {
				float yaw = this.Yaw;
				while(yaw >= 360) yaw -= 360;
				return yaw;
			}
		}
		public CharacterState State { get { return state; } }
		public CharacterMode Mode { get { return mode; } }
		public CharacterProcess Process { get { return process; } }
		public CharacterMode PreviousMode { get { return previousMode; } }
		/// <summary>
		/// A stored process counts only while the mode is Process.
		/// </summary>
		public bool IsProcessing(CharacterProcess value) {
			return mode == CharacterMode.Process && process == value;
		}
		[ContentSerializerIgnore] public bool IsDiving {
			get { return isDiving; }
			set { if(isDiving != value)isDiving = value; }
		}
		/// <summary>
		/// Needs fainting plus both Sp and Hp at or below zero.
		/// </summary>
		public bool IsDying { get { return IsFainted && Status.Sp <= 0f && Status.Hp <= 0f; } }
		/// <summary>
		/// The speed of TrueVelocity, the movement actually made.
		/// </summary>
		public float TrueSpeed { get { return TrueVelocity.Length(); } }
		public CharacterAnimation AnimationID { get { return animationID; } }
		[ContentSerializerIgnore] public Animation.Animation Animation { get { return AnimationManager.Animation; } }
		public bool IsDirectLeft {
			get { return direct == Direct.Left; }
			set { Direct = value ? Direct.Left : Direct.Right; }
		}
		public bool IsFalseFacing { get {
			// True when exactly one of facing left and being turned holds: left and not turned
			// gives true, left and turned gives false. A near-sided animation inverts the result.
			bool value = (direct == Direct.Left) != turned;
			if(Animation.IsNearSided) value = !value;
			return value; } }
		public bool IsHoldingWeapon { get { return HoldingObject is Weapon; } }
		public bool IsHoldingCharacter { get { return HoldingObject is Character; } }
		[ContentSerializerIgnore] public bool IsCarrying{
			// IsCarrying also needs a held object, while IsCarryingType reports the flag alone.
			get { return isCarrying && HoldingObject != null; }
			set { isCarrying = value; }
		}
		public bool IsCarryingType { get { return isCarrying; } }
		public bool IsPickingUp { get { return IsProcessing(CharacterProcess.Pickup); } }
		public bool IsUsingPortal { get { return IdlePortal != null; } }
		/// <summary>
		/// Run by the constructor and again by Initialize, so every manager, the controller, the
		/// log and the event tickets are replaced each time.
		/// </summary>
		void InitializeClasses() {
			Matrix = Matrix.Identity;
			RotationMatrix = Matrix.Identity;
			AnimationManager = new AnimationControl();
			Control = new Controller();
			CollidePack = new CollisionPack(this);
			AutomationManager = new AutomationManager();
			EventManager = new EventManager();
			Log = new GameLog();
			EventTickets = new List<EntityEventTicket>();
			Limbs.SetParent(this);
		}
		public void ResetState() {
			SetState(CharacterState.Ready, CharacterMode.Idle);
		}
		/// <summary>
		/// Each part gets its own timestamp only when it changes, and previousMode is kept only on
		/// a real mode change, so repeated calls with the same mode leave it alone.
		/// </summary>
		public void SetState(CharacterState newState, CharacterMode newMode) {
			if(state == newState && newMode == mode)return;
			if(state != newState) {
				state = newState;
				StateChangeTimeStamp = Data.GetTime();
			}
			if(mode != newMode) {
				previousMode = mode;
				ModeChangeTimeStamp = Data.GetTime();
				mode = newMode;
			}
		}
		public void SetState(CharacterState state, CharacterMode mode, CharacterProcess newProcess) {
			// The process timestamp restarts on every call with Process mode, even when the
			// character was already processing; the process is set after the state, even when the
			// state and mode were unchanged.
			if(mode == CharacterMode.Process)ProcessTimeStamp = Data.GetTime();
			SetState(state, mode);
			process = newProcess;
		}
		public void SetProcess(CharacterState state, CharacterProcess process) {
			SetProcess(state, process, null);
		}
		/// <summary>
		/// A null expiration clears any earlier ProcessExpirationTime.
		/// </summary>
		public void SetProcess(CharacterState state, CharacterProcess process, int? expiration) {
			ProcessExpirationTime = expiration;
			SetState(state, CharacterMode.Process, process);
		}
		public void SetAnimation(CharacterAnimation id, SortedList<string,
		                         Animation.Animation> dictionary) {
			animationID = id;
			// Attack and Technique take their names from the current AttackManager entries instead
			// of AnimationSet; a Technique changes the animation only while an attack is being
			// initiated, though animationID is still updated.
			if(id == CharacterAnimation.Attack) AnimationManager.Animation = dictionary[AttackManager.Attack.Animation.Name];
			else if(id == CharacterAnimation.Technique) {
				if(AttackManager.IsInitiatingAttack) AnimationManager.Animation = dictionary[AttackManager.Technique.GrabAnimation.Name];
			}
			else AnimationManager.Animation = dictionary[AnimationSet[(int)id].Name];
		}
		public void SetAnimation(CharacterAnimation id, string name, SortedList<string, Animation.Animation> dictionary, bool isLock) {
			animationID = id;
			// A locked animation goes through SetLockAnimation instead of plain assignment.
			if(isLock) AnimationManager.SetLockAnimation(dictionary[name]);
			else AnimationManager.Animation = dictionary[name];
		}
		public EntityEventTicket GetEventTicket(int ID) {
			// Returns the first ticket whose Type matches, or null.
			foreach(EntityEventTicket g in EventTickets) {
				if(g.Type == ID) return g;
			}
			return null;
		}
		public void PickUp(Weapon obj) {obj.AssignTo(this, !obj.IsFlatEntity);}
		public void PickUp(Character ent) {ent.AssignTo(this, true);}
		public void ReleaseObject() {
			if(HoldingObject != null) {
				((Entity.Entity)HoldingObject).ReleaseFromHolder();
				HoldingObject = null;
			}
		}
		public void UpdateMatrix() {UpdateMatrix(true);}
		public void UpdateMatrix(bool animate) {
			// The draw order is rebuilt when indices are stale or nothing is cached yet.
			if(!isIndicesListUpdated || drawOrder == null) drawOrder = GetDrawOrder();
			// Three separate passes: every limb is animated before any matrix is computed, and
			// every matrix is computed before any is finalized, so no limb works from another
			// limb's old values.
			for(int g = 0; g < drawOrder.Count; g++) {
				drawOrder[g].IsMatrixUpdated = false;
				if(animate) AnimationManager.AnimatePart(this, drawOrder[g]);
			}
			for(int g = 0; g < drawOrder.Count; g++) {
				drawOrder[g].DrawIndex = g;
				drawOrder[g].UpdateMatrix();
			}
			for(int g = 0; g < drawOrder.Count; g++) {
				drawOrder[g].FinalizeMatrix();
			}
			Cube world = GetWorldBound(true);
			// Once the character has lain on the ground for more than 100 time units, the vertical
			// extent of the bound comes from the torso alone.
			if(OnGround && AnimationManager.FrameIsLying &&
			   ElapsedGroundTime > 100) {
				Cube body = Body.GetWorldBound();
				world.Top = body.Top;
				world.Bottom = body.Bottom;
			}
			Bound = world;
			if(!isIndicesListUpdated) {
				UpdateIndices();
				isIndicesListUpdated = true;
			}
		}
		void Presave() {
			foreach(Limb g in Limbs) {
				// Attachment limbs with exactly one frame write that frame back into the limb;
				// automatic limbs lose their frames, angle and reversal, since animation sets
				// them.
				if(g.LinkType == LinkType.Attachment && g.Frame.Count == 1) g.Frame[0].ToLimb(g);
				if(g.LinkType == LinkType.Automatic) {
					g.Frame = null;
					g.Angle = 0;
					g.Reversed = false;
				}
			}
		}
		void InitializeLimbs() {
			foreach(Limb g in Limbs) {
				g.Parent = this;
				g.IsVisible = true;
				g.Refresh();
				g.InitialHeight = g.Height;
				g.InitialWidth = g.Width;
				for(int i = 0; i < g.vert.Length; i++) {
					// Every vertex normal faces Vector3.Backward, that is (0, 0, 1).
					g.vert[i].Normal = Vector3.Backward;
				}
			}
		}
		/// <summary>
		/// Order matters: limbs are initialized before FixDrawGroups relinks them, and
		/// InitialHeight is measured afterwards from the main-body bound only.
		/// </summary>
		public void Initialize() {
			this.InitializeClasses();
			InitializeLimbs();
			FixDrawGroups();
			IsHidden = false;
			MasterAlpha = 1;
			InitialHeight = (int)GetWorldBound(true).Height;
			DamageManager = new DamageManager(this);
			// Capacities follow the number of fields Data.GetFields reports for each enum.
			AnimationSet = new Dictionary<int, AnimationInfo>(Data.GetFields(typeof(CharacterAnimation)).Length);
			AttackSet = new Dictionary<int, Attack>(Data.GetFields(typeof(AttackID)).Length);
			TechniqueSet = new Dictionary<int, Technique>(Data.GetFields(typeof(TechniqueID)).Length);
			AttackManager = new AttackManager(this);
			AttackManager.AttackID = AttackID.WeakAttackA;
		}
		/// <summary>
		/// Rebuilds limb references from saved IDs and relinks root and pair limbs to this
		/// instance's list; any limb missing from a group list is put into the Body group.
		/// </summary>
		public void FixDrawGroups() {
			frontDrawGroups = new List<List<Limb>>(new List<Limb>[frontDrawGroupsIDs.Count]);
			backDrawGroups = new List<List<Limb>>(new List<Limb>[backDrawGroupsIDs.Count]);
			for(int i = 0; i < frontDrawGroupsIDs.Count; i++) {
				frontDrawGroups[i] = new List<Limb>(new Limb[frontDrawGroupsIDs[i].Count]);
				for(int j = 0; j < frontDrawGroupsIDs[i].Count; j++) {
					frontDrawGroups[i][j] = Limbs[frontDrawGroupsIDs[i][j]];
				}
			}
			for(int i = 0; i < backDrawGroupsIDs.Count; i++) {
				backDrawGroups[i] = new List<Limb>(new Limb[backDrawGroupsIDs[i].Count]);
				for(int j = 0; j < backDrawGroupsIDs[i].Count; j++) {
					backDrawGroups[i][j] = Limbs[backDrawGroupsIDs[i][j]];
				}
			}
			// Copied because the next GetDrawOrder call reuses and clears the same buffer.
			List<Limb> drawOrder = new List<Limb>(GetDrawOrder(backDrawGroups));
			List<Limb> frontDrawOrder = GetDrawOrder(frontDrawGroups);
			for(int i = 0; i < Limbs.Count; i++) {
				if(this.Limbs[i].rootLimb != null) {
					// Root and pair references are re-pointed by ID so they refer to this
					// instance's Limbs entries.
					Limbs[i].rootLimb = Limbs[Limbs[i].rootLimb.ID];
				}
				if(Limbs[i].pairLimb != null) {
					Limbs[i].pairLimb = Limbs[Limbs[i].pairLimb.ID];
				}
				Limbs[i].Reversed = false;
				if(Limbs[i].LinkType == LinkType.Attachment) {
					if(Limbs[i].Frame == null) Limbs[i].Frame = new List<LimbFrame>();
					// An attachment limb needs at least one frame; a missing one is taken from the
					// limb as it is, as CharacterBoneList.Add does.
					if(Limbs[i].Frame.Count == 0) Limbs[i].Frame.Add(new LimbFrame(Limbs[i], true));
					Limbs[i].Frame[0].ToLimb(Limbs[i]);
				}
				// One flag per vertex of the limb's four-vertex quad.
				if(Limbs[i].IsVertDead == null) Limbs[i].IsVertDead = new bool[4];
				if(Limbs[i].IsVertSheared == null) Limbs[i].IsVertSheared = new bool[4];
				// A limb found in neither order is added to the Body group, once per side.
				if(!frontDrawOrder.Contains(Limbs[i])) {
					frontDrawGroups[(int)CharacterLayer.Body].Add(Limbs[i]);
				}
				if(!drawOrder.Contains(Limbs[i])) {
					backDrawGroups[(int)CharacterLayer.Body].Add(Limbs[i]);
				}
			}
		}
		[ContentSerializerIgnore] public ColorSet Color1 {
			get { return colorScheme1; }
			// Each color setter repaints at once; RefreshColors skips limbs with a Custom scheme.
			set { colorScheme1 = value; RefreshColors(); }
		}
		[ContentSerializerIgnore] public ColorSet Color2 {
			get { return colorScheme2; }
			set { colorScheme2 = value; RefreshColors();}
		}
		[ContentSerializerIgnore] public ColorSet Color3 {
			get { return colorScheme3; }
			set { colorScheme3 = value; RefreshColors();}
		}
		[ContentSerializerIgnore] public ColorSet Color4 {
			get { return colorScheme4; }
			set { colorScheme4 = value; RefreshColors();}
		}
		/// <summary>
		/// A turned character draws from the back groups.
		/// </summary>
		[ContentSerializerIgnore] public List<List<Limb>> DrawGroups { get { return turned ? backDrawGroups : frontDrawGroups; } }
		[ContentSerializerIgnore] public List<CharacterLayer> TurnedLayers {
			get {
				// Created on first read, so the getter never returns null.
				if(turnedLayers == null) turnedLayers = new List<CharacterLayer>();
				return turnedLayers;
			}
			set {
				// Only a different list reference invalidates the indices; changing the current
				// list in place does not.
				if(turnedLayers != value) {
					turnedLayers = value;
					isIndicesListUpdated = false;
				}
			}
		}
		[ContentSerializerIgnore] public CharacterLayerOrder LayerOrder {
			get { return layerOrder; }
			set {
				if(layerOrder != value) {
					// A layer order change also asks the animation manager to recompute angles.
					AnimationManager.IsAngleUpdateNeeded = true;
					layerOrder = value;
					isIndicesListUpdated = false;
				}
			}
		}
		[ContentSerializerIgnore] public Limb Body {
			get { return Limbs[(int)LimbID.Torso]; }
		}
		void SwapPairs(bool changeDirect, bool accurate) {
			// Each pair is handled once: when a limb is swapped its partner is marked, so the loop
			// skips it later.
			for(int i = 0; i < Limbs.Count; i++) {
				swapped[i] = false;
			}
			foreach(Limb g in Limbs) {
				if(g.pairLimb != null && !swapped[Limbs.IndexOf(g)]) {
					swapped[Limbs.IndexOf(g.pairLimb)] = true;
					Limb L = g.pairLimb;
					// Color scheme, custom color, name, visibility, function index and matrix
					// trade places, so each side keeps its look while the limbs change sides.
					ColorScheme b = L.ColorScheme;
					L.ColorScheme = g.ColorScheme;
					g.ColorScheme = b;
					ColorSet c = L.CustomColor;
					L.CustomColor = g.CustomColor;
					g.CustomColor = c;
					string d = L.Name;
					L.Name = g.Name;
					g.Name = d;
					bool b1 = L.IsVisible;
					L.IsVisible = g.IsVisible;
					g.IsVisible = b1;
					Data.Swap(ref L.FunctionIndex, ref g.FunctionIndex);
					if(Animation != null) {
						// Angles are traded only with an animation and the accurate flag; after
						// the trade, a limb's angle is negated when its partner is in a turned
						// layer or its own layer is turned in the next frame.
						if(accurate) {
							float swp = L.Angle;
							L.Angle = g.Angle;
							g.Angle = swp;
							swp = L.TargetAngle;
							L.TargetAngle = g.TargetAngle;
							g.TargetAngle = swp;
							bool tr = AnimationManager.NextFrame.TurnedLayers.Contains(GetCharacterLayer(g));
							bool lr = AnimationManager.NextFrame.TurnedLayers.Contains(GetCharacterLayer(L));
							if(g.InTurnedLayer || lr) {
								L.Angle = -L.Angle;
								L.TargetAngle = Data.GetLockedDegree(-L.TargetAngle);
							}
							if(L.InTurnedLayer || tr) {
								g.Angle = -g.Angle;
								g.TargetAngle = Data.GetLockedDegree(-g.TargetAngle);
							}
						}
					}
					Matrix k = L.matrix;
					L.matrix = g.matrix;
					g.matrix = k;
				}
			}
		}
		public void ChangeDirect() {ChangeDirect(false);}
		public void ChangeDirect(bool accurate) {
			// The torso anchor's X is read after the facing flips and before any limb moves; each
			// limb's FlipX gets its offset from that X.
			direct = OppositeDirect;
			float x = Body.AnchorPos.X;
			AnimationManager.AutoPupilsFoward(direct);
			foreach(Limb g in Limbs) g.FlipX(x - g.X);
			SwapPairs(true, accurate);
			AnimationManager.IsAngleUpdateNeeded = true;
		}
		public void ChangeTurn() {ChangeTurn(false);}
		public void ChangeTurn(bool accurate) {
			turned = !turned;
			foreach(Limb g in Limbs) {
				// A single-sided limb is hidden when its LayerTurned value matches IgnoreBackface;
				// every other limb is drawn.
				g.IsDrawn = !(g.IsSingleSided && g.LayerTurned == g.IgnoreBackface);
			}
			SwapPairs(false, accurate);
			AnimationManager.IsAngleUpdateNeeded = true;
			// Turning swaps front and back groups, so the index lists must be rebuilt.
			isIndicesListUpdated = false;
		}
		public void RefreshColors() {
			foreach(Limb g in Limbs) { if(g.ColorScheme != ColorScheme.Custom) g.RefreshColor(); }
		}
		public void UpdateLocalVerticies(TextureAtlas atlas) {
			LocalVertList = new Vertex[Limbs.Count * 4 * multi];
			for(int i = 0; i < Limbs.Count; i++) {
				// Each limb owns four consecutive vertices starting at i * 4, the base
				// BuildVertexIndex uses later.
				Limbs[i].LocalVertexStartIndex = i * 4;
				TextureImage texImg = atlas == null ? null : Limbs[i].GetTextureImage(atlas);
				for(int j = 0; j < Limbs[i].vert.Length; j++) {
					int currentVertexInd = i * 4 + j;
					LocalVertList[currentVertexInd] = Limbs[i].vert[j];
					LocalVertList[currentVertexInd].Shadow = Limbs[i].shadowColor;
					LocalVertList[currentVertexInd].Alphaf = Limbs[i].Alphaf;
					if(atlas != null) {
						// Atlas pixel offset plus image size times local UV, divided by the atlas
						// size: offset (256, 0), size (64, 64), UV (1, 1) and an atlas of 1024
						// give (0.3125, 0.0625).
						LocalVertList[currentVertexInd].TextureCoordinate =
							(texImg.TextureCoordinate + texImg.GetSize() * Limbs[i].vert[j].TextureCoordinate) * (1f / (float)atlas.Size);
					}
				}
			}
		}
		/// <summary>
		/// Returns the shared buildDrawOrder list, so callers that keep it must copy it before
		/// calling again.
		/// </summary>
		public List<Limb> GetDrawOrder() {
			SetArrangedDrawOrder(buildOrder, LayerOrder);
			buildDrawOrder.Clear();
			for(int i = 0; i < GroupCount; i++) {
				// A group comes from the back side when the turned flag differs from its layer
				// being in TurnedLayers: not turned with the layer listed picks the back groups.
				List<List<Limb>> drawGroup = (turned != TurnedLayers.Contains((CharacterLayer)buildOrder[i])
										? backDrawGroups : frontDrawGroups);
				buildDrawOrder.AddRange(drawGroup[buildOrder[i]]);
			}
			return buildDrawOrder;
		}
		public List<Limb> GetDrawOrder(List<List<Limb>> groupList) {
			SetArrangedDrawOrder(buildOrder, LayerOrder);
			buildDrawOrder.Clear();
			// Groups are appended in the order SetArrangedDrawOrder gives, not in index order.
			for(int i = 0; i < groupList.Count; i++) {
				buildDrawOrder.AddRange(groupList[buildOrder[i]]);
			}
			return buildDrawOrder;
		}
		public List<Limb> GetDrawGroup(Limb source) {
			for(int i = 0; i < DrawGroups.Count; i++) {
				if(DrawGroups[i].Contains(source))return DrawGroups[i];
			}
			return null;
		}
		/// <summary>
		/// The layer is the index of the limb's group within the current DrawGroups.
		/// </summary>
		public CharacterLayer GetCharacterLayer(Limb source) { return (CharacterLayer)DrawGroups.IndexOf(GetDrawGroup(source)); }
		static List<CharacterLayer> layers = new List<CharacterLayer>(GroupCount);
		void AddLayers(CharacterLayer l0, CharacterLayer l1, CharacterLayer l2, CharacterLayer l3, CharacterLayer l4, CharacterLayer l5, CharacterLayer l6, CharacterLayer l7, CharacterLayer l8, CharacterLayer l9) {
			layers.Add(l0);
			layers.Add(l1);
			layers.Add(l2);
			layers.Add(l3);
			layers.Add(l4);
			layers.Add(l5);
			layers.Add(l6);
			layers.Add(l7);
			layers.Add(l8);
			layers.Add(l9);
		}
		/// <summary>
		/// Fills list with group indices in drawing order; Normal uses 0 to 9, and the other orders
		/// list the layers explicitly through the shared static layers buffer. Turned characters
		/// get the whole order reversed.
		/// </summary>
		public List<int> SetArrangedDrawOrder(List<int> list, CharacterLayerOrder order) {
			list.Clear();
			layers.Clear();
			if(order == CharacterLayerOrder.Normal) {
				for(int i = 0; i < GroupCount; i++) {
					list.Add(i);
				}
			}
			else if(order == CharacterLayerOrder.BackArmInFront) {
				AddLayers(CharacterLayer.Back, CharacterLayer.BackCoat, CharacterLayer.BackLeg, CharacterLayer.Body, CharacterLayer.FrontLeg, CharacterLayer.FrontCoat, CharacterLayer.Head, CharacterLayer.BackArm, CharacterLayer.FrontArm, CharacterLayer.Front);
			}
			else if(order == CharacterLayerOrder.BackArmInFrontOfBody) {
				AddLayers(CharacterLayer.Back, CharacterLayer.BackCoat, CharacterLayer.BackLeg, CharacterLayer.Body, CharacterLayer.BackArm, CharacterLayer.FrontLeg, CharacterLayer.FrontCoat, CharacterLayer.Head, CharacterLayer.FrontArm, CharacterLayer.Front);
			}
			else if(order == CharacterLayerOrder.BackArmExtendedBack) {
				AddLayers(CharacterLayer.BackArm, CharacterLayer.Back, CharacterLayer.BackCoat, CharacterLayer.BackLeg, CharacterLayer.Body, CharacterLayer.Head, CharacterLayer.FrontLeg, CharacterLayer.FrontCoat, CharacterLayer.FrontArm, CharacterLayer.Front);
			}
			else if(order == CharacterLayerOrder.ArmsBehindBody) {
				AddLayers(CharacterLayer.BackArm, CharacterLayer.FrontArm, CharacterLayer.Back, CharacterLayer.BackCoat, CharacterLayer.BackLeg, CharacterLayer.Body, CharacterLayer.Head, CharacterLayer.FrontLeg, CharacterLayer.FrontCoat, CharacterLayer.Front);
			}
			if(layers != null) {
				foreach(CharacterLayer g in layers) list.Add((int)g);
			}
			if(Turn) list.Reverse();
			return list;
		}
		public Limb FindLimb(string limbName) {
			foreach(Limb g in Limbs) {
				if(g.Name == limbName)return g;
			}
			return null;
		}
		public Limb FindLimb(LimbFunc func, int index) {
			foreach(Limb g in Limbs) {
				// Only automatic limbs match by function and index.
				if(g.LinkType == LinkType.Automatic && g.Function == func &&
				   g.FunctionIndex == index) return g;
			}
			return null;
		}
		public Limb FindLimbSafe(LimbFunc func, int index) {
			Limb result = FindLimb(func, index);
			// Falls back to the torso when no limb matches.
			return result == null ? Body : result;
		}
		public Cube GetWorldBound(bool mainOnly) {
			Cube result;
			result = new Cube();
			// The bound starts as the entity position, so the character's origin always lies
			// inside it.
			result.Collapse(Position);
			foreach(Limb part in Limbs) {
				// With mainOnly, attachments and tail limbs are left out; invisible limbs are left
				// out always.
				if(mainOnly && (part.LinkType != LinkType.Automatic ||
				                part.Function == LimbFunc.Tail ||
				                part.Function == LimbFunc.TailTip)) continue;
				if(part.IsVisible) result.Union(part.GetWorldBound());
			}
			return result;
		}
		/// <summary>
		/// Writes two triangles per limb, (s, s+1, s+2) and (s+2, s+1, s+3); a limb starting at 8
		/// gives 8, 9, 10, 10, 9, 11. Returns the number of indices written, six per limb.
		/// </summary>
		int BuildVertexIndex(ref short[] indexList, List<Limb> list) {
			int arraySize = list.Count * 6;
			if(indexList == null || indexList.Length < arraySize)indexList = new short[arraySize];
			int j = 0;
			int k = 0; 
			for(; j < list.Count; j++) {
				int ii = k * 6;
				indexList[ii] = (short)list[j].LocalVertexStartIndex;
				indexList[ii + 1] = (short)(list[j].LocalVertexStartIndex + 1);
				indexList[ii + 2] = (short)(list[j].LocalVertexStartIndex + 2);
				indexList[ii + 3] = indexList[ii + 2];
				indexList[ii + 4] = indexList[ii + 1];
				indexList[ii + 5] = (short)(list[j].LocalVertexStartIndex + 3);
				k++;
			}
			return arraySize;
		}
		void UpdateIndices() {
			List<Limb> drawOrder = GetDrawOrder();
			rootLimbs.Clear();
			stencilLimbs.Clear();
			renderLimbs.Clear();
			// Drawn hand and wrist attachments go to the stencil list and their drawn root limbs,
			// once each, to the root list; every other drawn limb is rendered unless it was
			// already taken as a root.
			foreach(Limb dl in drawOrder) {
				if(!dl.IsDrawn) continue;
				if(dl.LinkType == LinkType.Attachment && (dl.Function == LimbFunc.Hand || dl.Function == LimbFunc.Wrist)) {
					stencilLimbs.Add(dl);
					if(rootLimbs.Contains(dl.rootLimb) || !dl.rootLimb.IsDrawn) continue;
					rootLimbs.Add(dl.rootLimb);
				}
				else if(!rootLimbs.Contains(dl)) renderLimbs.Add(dl);
			}
			RootIndexCount = BuildVertexIndex(ref rootStencilIndices, rootLimbs);
			StencilIndexCount = BuildVertexIndex(ref stencilIndices, stencilLimbs);
			LimbIndexCount = BuildVertexIndex(ref limbIndices, renderLimbs);
		}
	}
}
