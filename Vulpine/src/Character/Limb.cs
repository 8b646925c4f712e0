using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Animation;

namespace Vulpine.Character
{
	/// <summary>
	/// A limb is a single bone or attachment that is a piece of a character. Limbs are parented to other limbs and/or have frames that animate them.
	/// </summary>
	[Serializable]
	public class Limb
	{
        [ContentSerializerIgnore]
		public Character Parent;
		public LinkType LinkType = LinkType.Attachment;
		public int LocalVertexStartIndex;
		public Vertex[] vert = new Vertex[4];
		public int ID;
		[ContentSerializer]
		private string name;
		[ContentSerializer]
		private string textureName;
		[ContentSerializer]
		private string textureCategory;
		[ContentSerializerIgnore]
		private Texture2D texture;
		public Color shadowColor;
        [ContentSerializer(SharedResource=true)]
		public Limb rootLimb;
        [ContentSerializer(SharedResource=true)]
		public Limb pairLimb;
		public List<LimbFrame> Frame;
		public LimbFunc Function;
		public int FunctionIndex;
		public bool IsNegativeAngled;
        [ContentSerializerIgnore]
		public bool InTurnedLayer;
		public bool isPerfectPair;
		public int DrawIndex;
        /// <summary>
        /// Used as a flag so we only calculate the matrix once per frame.
        /// </summary>
        public bool IsMatrixUpdated;
        /// <summary>
        /// Will skip evaluating matrices for this limb if not initially flagged. This should be used for static bases for limbs like equipment that never move.
        /// </summary>
        public bool IsFrozen;
        [ContentSerializer]
        private bool isNotDrawn;
        public bool IsSingleSided, HasDeadVerts, HasShearedVerts;
        [ContentSerializer]
        private bool nonabsorbent;
		#region Animation
        [ContentSerializer]
        private bool[] vertIsDead = new bool[4]; //Is this vert dead? So we know to use the Matrix method instead of BindPose method.
        [ContentSerializer]
        private bool[] vertIsSheared = new bool[4]; //Is this vert sheared? Used for limbs like capes that need swaying from vertical motion.
		public Matrix matrix = new Matrix();
        [ContentSerializer]
		private ColorSet customColor = new ColorSet(Color.Black, Color.White);
        [ContentSerializer]
		private ColorScheme colorScheme = ColorScheme.Custom;
        [ContentSerializer]
		private float alpha = 1;
		private float angle;
		private float lastAngle;
		private float targetAngle;
		private float lastTargetAngle;
		private bool reversed;
        [ContentSerializer]
		private Cube bound = new Cube();
        [ContentSerializer]
		private Vector3 anchor = new Vector3();
        [ContentSerializer]
        private float shearBounce = 1.5f;
        [ContentSerializer]
        private float shearPercent = 1;
        [ContentSerializerIgnore]
		public Vector2 AnimationValue;
        [ContentSerializerIgnore]
		public Vector2 LastAnimationValue;
        [ContentSerializerIgnore]
        public float InitialWidth;
        [ContentSerializerIgnore]
        public float InitialHeight;
        [ContentSerializerIgnore]
        public Vector3 ShearMomentum;
        [ContentSerializerIgnore]
        public Vector2 ShearTarget;
        [ContentSerializerIgnore]
        public Vector3 Offset;
		#endregion
		public bool IsVisible = true;
        public bool IgnoreBackface = true;
        private static Vector3[] transformedVerts;

        #region Get/Set
        public bool IsAttachment { get { return LinkType == LinkType.Attachment; } }
        public bool IsBone { get { return LinkType == LinkType.Limb; } }
        [ContentSerializerIgnore]
        public string Name { get { return name; } set { name = value; } }
		public float Width { get { return bound.Width; } }
		public float Height { get { return bound.Height; } }
        [ContentSerializerIgnore]
        public float X { get { return bound.X; } set { bound.X = value; } }
        [ContentSerializerIgnore]
        public float Y { get { return bound.Y; } set { bound.Y = value; } }
        [ContentSerializerIgnore]
        public float Z { get { return bound.Z; } set { bound.Z = value; } }
        [ContentSerializerIgnore]
        public Vector3 Pos { get { return bound.Position; } set { bound.X = value.X; bound.Y = value.Y; bound.Z = value.Z; } }
        [ContentSerializerIgnore]
        public Cube Bound { get { return bound; } set { bound = value; } }
        public bool LayerTurned { get { return !(Parent.TurnedLayers.Contains(Parent.GetCharacterLayer(this)) == Parent.Turn); } }
		#region Animation
        /// <summary>
        /// Flipping mirrors this limb and all its descendants through this limb's anchor X, so the
        /// whole branch changes sides together. Nothing happens if the value is unchanged.
        /// </summary>
        [ContentSerializerIgnore]
		public bool Reversed { get { if (LinkType != LinkType.Limb) return false; return reversed; } set { if (reversed != value) { List<Limb> kids = GetAllChildrenList(); kids.Add(this); foreach (Limb l in kids) l.FlipX(Pos.X - l.Pos.X + Anchor.X); reversed = value; } } } //Reversed will return false if it's an attachment.
        /// <summary>
        /// To get the visual angle of a limb to its parent, check the matrix.
        /// </summary>
        [ContentSerializerIgnore]
		public float Angle { get { return angle; } set { for (; value < 360; value += 360) { } for (; value > 360; value -= 360) { } angle = value; } }
        [ContentSerializerIgnore]
		public float LastAngle { get { return lastAngle; } set { lastAngle = value; } }
        [ContentSerializerIgnore]
		public float TargetAngle { get { return targetAngle; } set { targetAngle = value; } }
		public float LastTargetAngle { get { return lastTargetAngle; } }
		public float TotalAngle //Used for when a animation should refresh or be based off another animation.
		{
			get
			{
				// A limb with no root always reports 0, so the total counts only the angles below
				// the top limb. The result is reduced only from above 360.
				float total = Angle;
				if (rootLimb != null)
					total += rootLimb.TotalAngle;
				else
					total = 0;
				while (total > 360)
					total -= 360;
                return total;
			}
		}
        [ContentSerializerIgnore]
		public Vector3 Anchor { get { if (LinkType != LinkType.Limb) return Bound.Center; return anchor; } set { anchor = value; } }
		public Vector3 AnchorPos { get { return Pos + Anchor; } }
        [ContentSerializerIgnore]
        public bool[] IsVertDead { get { return vertIsDead; } set { vertIsDead = value; HasDeadVerts = false; foreach (bool b in vertIsDead) if (b) HasDeadVerts = true; } } //IsVertDead updates HasDeadVerts
        [ContentSerializerIgnore]
        public bool[] IsVertSheared { get { return vertIsSheared; } set { vertIsSheared = value; } }
        [ContentSerializerIgnore]
        public float ShearBounce { get { return shearBounce; } set { shearBounce = value; } }
        [ContentSerializerIgnore]
        public float ShearPercent { get { return shearPercent; } set { shearPercent = value; } }
		#endregion
        public string TextureName { get { return textureName; } }
        public string TextureCategory { get { return textureCategory; } }
        [ContentSerializerIgnore]
        public float Alphaf { get { return alpha; } set { alpha = value; } }
        [ContentSerializerIgnore]
        public ColorScheme ColorScheme { get { return colorScheme; } set { if (colorScheme != value) { colorScheme = value; RefreshColor(); } } }
        [ContentSerializerIgnore]
        public ColorSet CustomColor { get { return customColor; } set { customColor = value; if (colorScheme == ColorScheme.Custom) RefreshColor(); } }
        [ContentSerializerIgnore]
        public bool IsAbsorbentMaterial { get { return !nonabsorbent; } set { nonabsorbent = !value; } }
        /// <summary>
        /// This needs more than one frame, and the function must also support frames.
        /// </summary>
        public bool HasFrames { get { return Frame.Count > 1 && Expression.HasFrames((AttachFunc)Function); } }
        [ContentSerializerIgnore]
        public bool IsNotDrawn { get { return isNotDrawn; } set { if (isNotDrawn != value) { isNotDrawn = value; Parent.isIndicesListUpdated = false; } } }
        [ContentSerializerIgnore]
        public bool IsDrawn { get { return !isNotDrawn; } set { IsNotDrawn = !value; } }
		#endregion

		/// <summary>
		/// For serialization use only.
		/// </summary>
		private Limb()
		{

		}

		/// <summary>
		/// Creates a new limb with the specified image but no nexus or animations. 
		/// </summary>
		/// <param name="img">Image to use for this limb.</param>
		/// <param name="root">The root limb is the one this limb is linked to.</param>
		/// <param name="scheme">Color scheme</param>
		/// <param name="limbname">Name to use for this limb.</param>
		/// <param name="linkType">Is this link a limb (which bends) or an attachment (which doesn't)</param>
		public Limb(TextureImage img, Limb root, ColorScheme scheme, string limbname, LinkType linkType)
		{
			// UVs are flipped in V because vertex Y grows upward while texture rows grow downward.
			vert[0] = new Vertex(new Vector3(0, 0, 0), Vector3.Backward, new Vector2(0, 1));
			vert[1] = new Vertex(new Vector3(0, img.Height, 0), Vector3.Backward, new Vector2(0, 0));
			vert[2] = new Vertex(new Vector3(img.Width, 0, 0), Vector3.Backward, new Vector2(1, 1));
			vert[3] = new Vertex(new Vector3(img.Width, img.Height, 0), Vector3.Backward, new Vector2(1, 0));
			bound.Width = img.Width;
			bound.Height = img.Height;
			textureName = img.Name;
			textureCategory = img.Category;
			rootLimb = root;
			name = limbname;
			colorScheme = scheme;
			// Default anchor is the image centre. For example, a 40×60 image gets (20, 30).
			Anchor = new Vector3(Width / 2, Height / 2, 0);
			LinkType = linkType;
			// The matrix starts as identity. A default Matrix is all zeros and would collapse the
			// verts.
			matrix.M11 = 1;
			matrix.M22 = 1;
			matrix.M33 = 1;
			matrix.M44 = 1;
		}

		/// <summary>
		/// Gets the limb that is currently behind this one.
		/// </summary>
		/// <returns>The limb right behind this one.</returns>
		public Limb GetBehindThis()
		{
			List<Limb> ord = Parent.GetDrawOrder();
			int index = ord.IndexOf(this);
			index = index - 1;
			if (!Data.InRange(index, 0, ord.Count - 1))
				return null;
			return ord[index];
		}

		/// <summary>
		/// Gets the limb that is currently in front of this one.
		/// </summary>
		public Limb GetInFrontOfThis()
		{
			List<Limb> ord = Parent.GetDrawOrder();
			int index = ord.IndexOf(this);
			index = index + 1;
			if (!Data.InRange(index, 0, ord.Count - 1))
				return null;
			return ord[index];
		}

		public void Refresh()
		{
			RefreshColor();
		}

		/// <summary>
		/// Gets the position of the anchor in world space (with rotation)
		/// </summary>
		public Vector3 GetWorldAnchor()
		{
			return Parent.Position + Vector3.Transform(anchor, matrix * Parent.RotationMatrix);
		}

		/// <summary>
		/// Makes this limb's image larger.
		/// </summary>
        /// <param name="x">Extends this distance along the X axis.</param>
		/// <param name="y">Extends this distance along the Y axis.</param>
		public void Expand(float x, float y, Vector3 origin, bool expandAnchor)
		{
			// A zero resize returns early. Zero sizes are bumped to 0.1 and shrinks are clamped to
			// leave 0.1, so the ratios below never divide by zero or go negative.
			if (x == 0 && y == 0)
				return;
			if (Width == 0)
				bound.Width = 0.1f;
			if (Height == 0)
				bound.Height = 0.1f;

			if (Width + x <= 0)
				x = -Width + .1f;
			if (Height + y <= 0)
				y = -Height + .1f;
			// Scale factors. For example, a width of 20 with x = 10 gives 1.5.
			float percentX = (Width + x) / Width;
			float percentY = (Height + y) / Height;
			// The position shifts so the origin point stays put. With origin at the bound's left
			// edge the offset is 0, and at the right edge the whole x moves left.
			Vector3 offset = new Vector3()
			{
				X = -x * ((origin.X - X) / Width),
				Y = -y * ((origin.Y - Y) / Height)
			};
			Pos += offset;
			// Without expandAnchor, the anchor is shifted back so it keeps its world position.
			// With it, the anchor scales along with the image.
			if (!expandAnchor)
				Anchor -= offset;
			else
				anchor = Vector3.Transform(anchor, Matrix.CreateScale(percentX, percentY, 1));
			for (int i = 0; i < vert.Length; i++)
            {
                vert[i].Position = Vector3.Transform(vert[i].Position, Matrix.CreateScale(percentX, percentY, 1));
            }
			UpdateBounds();
		}
		public void Expand(float x, float y)
		{
			Expand(x, y, bound.Center, false);
		}

		/// <summary>
		/// Makes this limb's image larger.
		/// </summary>
        /// <param name="x">Extends this distance along the X axis.</param>
		/// <param name="y">Extends this distance along the Y axis.</param>
		public void Expand(float x, float y, Vector3 origin)
		{
			Expand(x, y, origin, false);
		}

		/// <summary>
		/// Scales this linked limb (has no root bone) by a specified percent.
		/// </summary>
		/// <param name="percent">The percent to scale by, where the original size is 1</param>
		/// <param name="origin">The origin of the scaling (such as the bot or top of the limb) </param>
		public void ScaleLinked(float percent, Vector3 origin)
		{
			// The target size is the initial size times percent, so repeated calls do not
			// compound.
			float x = (InitialWidth * percent) - Width;
			float y = (InitialHeight * percent) - Height;
			Expand(x, y, origin);

			x = Width - InitialWidth;
			y = Height - InitialHeight;

			foreach (Limb l in GetChildrenList())
			{
				// Bent children are only repositioned through Offset. Attachment subtrees are
				// resized to the same percent about the same origin.
				if (l.LinkType == LinkType.Limb)
				{
					l.Offset.X = -x * ((origin.X - (l.Anchor.X + l.Pos.X + l.Offset.X)) / Width);
					l.Offset.Y = -y * ((origin.Y - (l.Anchor.Y + l.Pos.Y + l.Offset.Y)) / Height);
				}
				else
				{
					List<Limb> kids = l.GetAllChildrenList();
					kids.Add(l);
					foreach (Limb limb in kids)
					{
						limb.Expand(limb.InitialWidth*percent - limb.Width, limb.InitialHeight*percent - limb.Height, origin);
					}
				}
			}
		}

		/// <summary>
		/// Returns the size of the verts as if it wasn't cut off on any side.
		/// </summary>
		public Vector3 GetVertSize()
		{
			float minX = vert[0].X, minY = vert[0].Y, maxX = minX, maxY = minY;
			for (int i = 1; i < vert.Length; i++)
			{
				if (vert[i].X < minX)
					minX = vert[i].X;
				else if (vert[i].X > maxX)
					maxX = vert[i].X;
				if (vert[i].Y < minY)
					minY = vert[i].Y;
				else if (vert[i].Y > maxY)
					maxY = vert[i].Y;
			}
			return new Vector3(maxX - minX, maxY - minY, 0);
		}

		/// <summary>
		/// Rotates the limb's image.
		/// </summary>
		/// <param name="a">Angle to rotate by, in degrees.</param>
		public void RotateImage(float a)
		{
            Vector3 oldBound = new Vector3(Width, Height, 0);
            // Verts are centred on the old bound before rotating, then re-based by half of the
            // rotated extent so they start near zero again.
            for (int i = 0; i < vert.Length; i++)               
				vert[i].Position -= oldBound * .5f;
			for (int i = 0; i < vert.Length; i++)				
				vert[i].Position = Vector3.Transform(vert[i].Position, Matrix.CreateRotationZ(MathHelper.ToRadians(a)));
                // Only this single line is inside the loop body, so angle is advanced once per
                // vertex, four times in total.
                angle += a;
			Vector3 vertSize = GetVertSize();
			for (int i = 0; i < vert.Length; i++)                
				vert[i].Position += vertSize * .5f; //it takes into account that the verts are likely to be cut off
			UpdateBounds();
			// The position is shifted by half the growth so the rotated image stays centred where
			// the old one was.
			X -= (vertSize.X - oldBound.X) * .5f;
			Y -= (vertSize.Y - oldBound.Y) * .5f;			
		}

		/// <summary>
		/// Flips this limb horizontally.
		/// </summary>
        public void FlipX(float xOrigin)
		{
			Flip(new Vector2(xOrigin, 0), Matrix.CreateRotationY(MathHelper.ToRadians(180)));
		}

		/// <summary>
		/// Flips this limb vertically.
		/// </summary>
        public void FlipY(float yOrigin)
		{
			Flip(new Vector2(0, yOrigin), Matrix.CreateRotationX(MathHelper.ToRadians(180)));
		}

		/// <summary>
		/// Reverses the limb's image using a custom method.
		/// </summary>
		/// <param name="origin">The origin is the point in which the limb will be flipped through.</param>
		/// <param name="rotationMatrix">A rotation matrix, use CreateRotationX/CreateRotationY/CreateRotationZ to make this matrix.</param>
		public void Flip(Vector2 origin, Matrix rotationMatrix)
        {
            // Captured before UpdateVerts moves Pos, because the frame points are mirrored
            // relative to the pre-flip position.
            Vector2 posBeforeFlip = new Vector2(Pos.X, Pos.Y);
			Vector3 org = new Vector3(origin.X, origin.Y, 0);
            for (int i = 0; i < vert.Length; i++)
            {
                vert[i].Position -= org;
                vert[i].Position = Vector3.Transform(vert[i].Position, rotationMatrix);
                vert[i].Position += org;
	            // Rotating 180° about X or Y negates Z, so Z is reset to keep the quad flat.
	            vert[i].Z = 0;
            }
			anchor -= org;
			anchor = Vector3.Transform(anchor, rotationMatrix);
			anchor += org;
            // Mirroring can push verts below zero. UpdateVerts re-bases them to zero and moves Pos
            // and the anchor to compensate.
            UpdateVerts();
            UpdateBounds();            
            if (Frame != null)
                for (int i = 0; i < Frame.Count; i++)
                {
					Vector3 frameOffset = new Vector3(origin + posBeforeFlip - new Vector2(Frame[i].Position.X, Frame[i].Position.Y), 0);
                    for (int j = 0; j < Frame[i].Points.Length; j++)
                    {
						Frame[i].Points[j] -= frameOffset;
                        Frame[i].Points[j] = Vector3.Transform(Frame[i].Points[j], rotationMatrix);
                        Frame[i].Points[j] += frameOffset;
                        Frame[i].Points[j].Z = 0;
                    }
                    Frame[i].UpdateVerts();
                }            
        }

		/// <summary>
		/// Updates the limb's collision box.
		/// </summary>
		public void UpdateBounds()
		{
			Vector3 oldPos = Pos;			
			// Collapse and Union reset the bound's position, so Pos is restored afterwards. Width
			// and Height come only from the verts.
			bound.Collapse(vert[0].Position + oldPos);
			for (int i = 1; i < vert.Length; ++i)					
				bound.Union(vert[i].Position + oldPos);		
			Pos = oldPos;
		}

		/// <summary>
		/// Returns an array of Vector3's that describe the positions of Vert0, 1, 2, and 3. The point returned is the raw point, so if you need the world space version of it, use the Matrix.
		/// </summary>
		public Vector3[] GetTransformedLocalPoints()
		{
			// One static buffer is shared by all limbs. The returned array is overwritten by the
			// next call on any limb, so copy it if it must be kept.
			if (transformedVerts == null)
				transformedVerts = new Vector3[4];
			Matrix m = Parent.Matrix;
			for (int i = 0; i < transformedVerts.Length; i++)
				Vector3.Transform(ref Parent.LocalVertList[LocalVertexStartIndex + i].Position, ref m, out transformedVerts[i]);
			return transformedVerts;
		}


		/// <summary>
		/// Gets the bound of this limb's verts in the character's local vertex list.
		/// </summary>
		public Cube GetLocalBound()
		{
			return Cube.GetCube(Parent.LocalVertList, LocalVertexStartIndex, vert.Length);
		}

		public Cube GetWorldBound()
		{
			return Cube.GetCube(GetTransformedLocalPoints());
		}
        public Cube GetWorldBoundDrawn()
        {
			Cube c = GetWorldBound();
			c.Position += Parent.DrawOffset;
			return c;
        }

		private void MoveVerts(Vector3 move)
		{
			for (int i = 0; i < vert.Length; i++)
				vert[i].Position += move;
		}

		/// <summary>
		/// Shifts the image so the lowest x and lowest y of the verts are at a position of 0,0.
		/// </summary>
		public void UpdateVerts()
		{
			Vector3 min = vert[0].Position;
			for (int i = 1; i < vert.Length; ++i)
			{
				if (vert[i].X < min.X)
					min.X = vert[i].X;
				if (vert[i].Y < min.Y)
					min.Y = vert[i].Y;
			}
			// The verts move by -min while Pos moves by +min, so the world placement is unchanged.
			// The anchor moves by -min because it is stored relative to the verts.
			MoveVerts(-min);
			Pos += min;
			Anchor -= min;
		}

		/// <summary>
		/// Updates the last animation for usage in slowing down animation, where the frame data is updated once every other update.
		/// </summary>
		public void UpdateLastAnimation()
		{
			lastAngle = angle;
			lastTargetAngle = targetAngle;
			LastAnimationValue = AnimationValue;
		}

        public bool IsChildOf(Limb limb)
        {
            // A null limb never counts as a parent, even when this limb has no root.
            return rootLimb == limb && limb != null;
        }

        public ColorSet GetSchemeColor()
        {
            switch (colorScheme)
            {
                case ColorScheme.Scheme1: return Parent.Color1;
                case ColorScheme.Scheme2: return Parent.Color2;
                case ColorScheme.Scheme3: return Parent.Color3;
                case ColorScheme.Scheme4: return Parent.Color4;
                default: return customColor;
            }
        }

		public void SetAlpha(float alpha)
		{
			for (int i = 0; i < vert.Length; i++)
			{
				vert[i].Alphaf = alpha;
			}
		}

        public void SetVertColor(Color color)
        {
            for (int i = 0; i < vert.Length; i++)
                vert[i].Light = color;
        }

        public void RefreshColor()
        {
            ColorSet colSet = GetSchemeColor();
            for (int i = 0; i < vert.Length; i++)
            {
                vert[i].Light = colSet.Light;
            }
            shadowColor = colSet.Shadow;
            if (Parent.LocalVertList != null)
            {
                int vertexIndex = LocalVertexStartIndex;
                // Exactly four slots are written starting at LocalVertexStartIndex, matching the
                // quad's layout in the shared list.
                for (int i = 0; i < 4; i++)
                {
                    // The alpha is taken from Alphaf, not from the vert colour, and is scaled from
                    // 0 to 1 into the range 0 to 255. For example, 0.5 gives 127.
                    Parent.LocalVertList[vertexIndex + i].Light = new Color(vert[i].Light.R, vert[i].Light.G, vert[i].Light.B, (byte)(Alphaf * 255));
                    Parent.LocalVertList[vertexIndex + i].Shadow = shadowColor;
                }
            }
        }
		#region Matrix Methods
        /// <summary>
        /// Transforms a limb for non-bended verts
        /// </summary>
        private Matrix GetTransformationMatrix()
		{
			Matrix m = new Matrix();
			// Bind pose: this is the limb's offset from the parent, multiplied by the parent's
			// current matrix, with no rotation of its own.
			if (LinkType == LinkType.Limb && rootLimb != null)
			{
				m = Matrix.CreateTranslation(Pos - rootLimb.Pos) * rootLimb.matrix;
			}
			else if (LinkType == LinkType.Attachment)
			{
				// Attachments use the root of the nearest bending limb above them, so that
				// ancestor's root must exist.
				Limb nextLimb = GetNextLimbLink().rootLimb;
				m = Matrix.CreateTranslation(Pos - nextLimb.Pos) * nextLimb.matrix;
			}
			return m;
		}
		public Matrix GetDrawnMatrix()
		{
			// The draw offset is applied after all other transforms, so it shifts the final
			// on-screen position only.
			return matrix * Matrix.CreateTranslation(Parent.DrawOffset);
		}
        public void UpdateMatrix()
        {
            if (IsMatrixUpdated)
                return;
            // The flag is set before recursing so that each limb is evaluated at most once per
            // frame. It must be cleared externally before the next frame or the matrix stays
            // stale.
            IsMatrixUpdated = true;
            //Applies transformations, angles, and rotations to a bone's verts.
            bool isBent = LinkType == LinkType.Limb;
            // The parent's matrix must be current before it is multiplied in below, so it is
            // brought up to date first. IsMatrixUpdated stops this from happening again within the
            // same frame.
            if (rootLimb != null && !rootLimb.IsMatrixUpdated)
                rootLimb.UpdateMatrix();
            if (isBent)
            {
				Matrix identity, temp;
                float angle = Angle;
                if (IsNegativeAngled)
                    angle = -angle;
                // A left-facing character mirrors every bent limb, so the angle sign flips a
                // second time when IsNegativeAngled is also set.
                if (Parent.IsDirectLeft)
                    angle = -angle;
				//Verts are rotated first with anchor at 0, then translated to match position, with the anchor then in the correct position.
				identity = Matrix.CreateTranslation(-anchor);
				temp = Matrix.CreateRotationZ(MathHelper.ToRadians(angle));
				Matrix.Multiply(ref identity, ref temp, out identity);
				temp = Matrix.CreateTranslation(anchor);
				Matrix.Multiply(ref identity, ref temp, out identity);
				if (rootLimb != null)
				{
					if (rootLimb.rootLimb == null) //If no grandparent...
					{
						Matrix rot = Matrix.CreateRotationZ(MathHelper.ToRadians(Parent.Roll));						
						float angle2 = rootLimb.Angle;
						if (Parent.IsDirectLeft)
							angle2 = -angle2;
						Vector3 hipPos = new Vector3(0, AnchorPos.Y, 0);
						if (pairLimb == null)
						{
							matrix = Matrix.CreateTranslation(-anchor);
							// When there is no pair, the grandparent-less parent's own angle is
							// subtracted so the limb keeps its own angle rather than inheriting
							// the parent's rotation twice.
							temp = Matrix.CreateRotationZ(MathHelper.ToRadians(angle + -angle2));
							Matrix.Multiply(ref matrix, ref temp, out matrix);
							matrix.Translation += anchor + (Pos + Offset - rootLimb.Pos);
							Matrix.Multiply(ref matrix, ref rootLimb.matrix, out matrix);
						}
						else
						{//A pair limb (like hips) requires more computation because the limb parents need to be translated around the grandparent's origin, which is not the hip's origin.
							matrix = identity;
							matrix.Translation -= hipPos;
							// The hip rotation is applied about a point on the grandparent's
							// vertical axis at this limb's anchor height, not about this limb's
							// own anchor, so paired limbs such as hips swing together around the
							// body's centre line.
							temp = Matrix.CreateRotationZ(MathHelper.ToRadians(-angle2));
							Matrix.Multiply(ref matrix, ref temp, out matrix);
							matrix.Translation += hipPos - rootLimb.Pos;
							
							Matrix.Multiply(ref matrix, ref rootLimb.matrix, out matrix);
							// The roll is undone before Pos + Offset is added and then reapplied,
							// so the offset stays in unrolled space and is rotated by the roll
							// only once.
							Matrix.Invert(ref rot, out temp);
							Matrix.Multiply(ref matrix, ref temp, out matrix);
							matrix.Translation += Pos + Offset;
							Matrix.Multiply(ref matrix, ref rot, out matrix);

						}
					}
					else
					{
						matrix = identity;
						temp = Matrix.CreateTranslation(Pos + Offset - rootLimb.Pos);
						Matrix.Multiply(ref matrix, ref temp, out matrix);
						Matrix.Multiply(ref matrix, ref rootLimb.matrix, out matrix);
					}
				}
				else
				{//No root to use so pos is simply transformed by the angle.
					matrix = identity;
					temp = Matrix.CreateTranslation(Pos + Offset);
					Matrix.Multiply(ref matrix, ref temp, out matrix);
					temp = Matrix.CreateRotationZ(MathHelper.ToRadians(Parent.Roll));
					Matrix.Multiply(ref matrix, ref temp, out matrix);
				}
            }
            else
            {
                // Attachments do not bend. They only follow the parent's matrix, offset by their
                // position relative to it. This path needs a non-null rootLimb.
                Matrix temp = Matrix.CreateTranslation(Pos + Offset - rootLimb.Pos);
                Matrix.Multiply(ref temp, ref rootLimb.matrix, out matrix);
            }
        }
        public void FinalizeMatrix()
        {
            // Hidden limbs leave their slots in the shared vertex list untouched.
            if (!IsDrawn)
                return;
            int i = LocalVertexStartIndex;
            // Each draw index pushes the quad 0.2 units toward the viewer so that later limbs sort
            // in front. For example, DrawIndex 5 gives a Z of 1.0.
            Vector3 move = Vector3.Backward * 0.2f * DrawIndex;
			float wetPercent = nonabsorbent ? 0 : Parent.WetPercent;
			Matrix MatrixWithBindPose = Matrix.Identity;
            // Dead verts use the bind-pose matrix of the nearest bending ancestor instead of this
            // limb's matrix, so they stay fixed while the rest of the quad bends.
            if (HasDeadVerts)
                MatrixWithBindPose = GetTransformationMatrix();
            for (int j = 0; j < 4; j++)
            {
                //Each vert's position is calculated to be itself transformed by the bone's Matrix, which handles angle and position. ALl vertices are multiplied by their respective bone's Matrix
                if (HasDeadVerts && vertIsDead[j])
                {
                    Vector3.Transform(ref vert[j].Position, ref MatrixWithBindPose, out Parent.LocalVertList[i + j].Position);
					Parent.LocalVertList[i + j].Position += move;
                }
                else
                {
                    Vector3.Transform(ref vert[j].Position, ref matrix, out Parent.LocalVertList[i + j].Position);
					Parent.LocalVertList[i + j].Position += move;
                }
				if (IsVertSheared[j])
				{
                    // Vertical sway is capped at ±25 × shearPercent. Wetness adds up to 17 units
                    // of downward drag before the cap, and nonabsorbent limbs skip both the drag
                    // and the cap.
                    float limitY = 25 * shearPercent;
                    float rY = nonabsorbent ? ShearMomentum.Y : MathHelper.Clamp(ShearMomentum.Y + wetPercent * 17, -limitY, limitY);
					Parent.LocalVertList[i + j].Position.X -= ShearMomentum.X;
					Parent.LocalVertList[i + j].Position.Y -= rY;
				}                
            }           

        }
		#endregion

		#region World
		private List<Limb> children;
		private List<Limb> allChildren;
		public List<Limb> GetChildrenList() { return GetChildrenList(Parent.Limbs); }
		public List<Limb> GetChildrenList(CharacterBoneList Order)
		{
			// The same list instance is reused and cleared on every call, so a caller holding an
			// earlier result sees it change.
			if (children == null) children = new List<Limb>();
			children.Clear();
			foreach (Limb l in Order)
				if (this.Equals(l.rootLimb))
					children.Add(l);
			return children;
		}
		public List<Limb> GetAllChildrenList()
		{
			// This shared list is cleared on each call, and the recursive calls below rebuild the
			// child's own list, not this one. Children come before their parent in the result.
			if (allChildren == null) allChildren = new List<Limb>();
			allChildren.Clear();
			foreach (Limb l in Parent.Limbs)
				if (this.Equals(l.rootLimb))
				{
					foreach (Limb c in l.GetAllChildrenList())
						allChildren.Add(c);
					allChildren.Add(l);
				}
			return allChildren;
		}
		/// <summary>
		/// Gets the next true limb, where limb is a non-attachment link. If this is a limb, it returns itself.
		/// </summary>
		public Limb GetLastTrueLimb()
		{
			// A limb with no root returns itself. Otherwise the walk starts at the root, so a bent
			// limb returns its nearest bending ancestor, not itself.
			if (rootLimb == null)
				return this; //If no parent, simply return itself
			Limb currentLimb = rootLimb;
			while (true)
			{
				if (currentLimb.LinkType == LinkType.Limb) //If current limb is true, it's correct
					return currentLimb;
				currentLimb = currentLimb.rootLimb; //Move one more limb up until we reach a true limb
			}
		}

		/// <summary>
		/// Gets the next limb link (parent limb), which is almost certainly it's root limb but can also be its parent.
		/// </summary>
		public Limb GetNextLimbLink()
		{
			// This walks up until it finds a bending limb. It needs such an ancestor to exist.
			Limb currentLimb = rootLimb;
			while (true)
			{
				if (currentLimb.LinkType == LinkType.Limb)
					return currentLimb;
				currentLimb = currentLimb.rootLimb;
			}
		}
		#endregion

		#region Image Methods
		/// <summary>
		/// Gets the Texture2D of this texture from the atlas.
		/// </summary>
		public Texture2D GetTexture(TextureAtlas list)
		{
			try
			{
				// The texture is looked up once and cached. SetImage clears the cache so the next
				// call looks it up again.
				if (Equals(texture, null))
					texture = list.Image[textureCategory][textureName].Texture;
			}
			catch
			{
				throw new Exception("Entity Missing Textures");
			}
			return texture;
		}

		/// <summary>
		/// Gets the TextureImage of this texture from the atlas.
		/// </summary>
		public TextureImage GetTextureImage(TextureAtlas atlas)
		{
			return atlas.Image[textureCategory][textureName];
		}

		/// <summary>
		/// Sets the texture to a differnet one (with a different size).
		/// </summary>
		public void SetImage(TextureImage img)
		{
			texture = null;
			textureName = img.Name;
			textureCategory = img.Category;
		}
		#endregion

		/// <summary>
		/// Removes this limb and all its children from the character. Also removes it from the drawing list and returns the amount of limbs removed.
		/// </summary>
		/// <returns>Amount of limbs removed.</returns>
		public int Remove()
		{
			// The top limb cannot be removed. This returns 0 without touching anything.
			if (rootLimb == null)
				return 0; //Cannot remove, since this is a parent. Even if the model has several, even if the first doesn't have any children, we assume each character only has one valid parent in Limbs[0].
			int countBefore = Parent.Limbs.Count;
			// The list is a shared buffer from GetAllChildrenList. This limb is appended to it so
			// the whole branch is removed.
			List<Limb> limbsToRemove = GetAllChildrenList();
			limbsToRemove.Add(this);
			foreach (Limb l in limbsToRemove)
			{
				for (int j = 0; j < Character.GroupCount; j++)
                {
                    if (Parent.frontDrawGroups[j].Contains(l))
                        Parent.frontDrawGroups[j].Remove(l);
                    if (Parent.backDrawGroups[j].Contains(l))
                        Parent.backDrawGroups[j].Remove(l);
                }               
                // The partner's back-link is cleared so no remaining limb refers to a removed one.
                if (l.pairLimb != null)
                    l.pairLimb.pairLimb = null;
				Parent.Limbs.Remove(l);
			}
			// The return value is the actual drop in count, so limbs that were already absent are
			// not counted.
			return countBefore - Parent.Limbs.Count;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
