using System;
using System.Linq;
using System.Collections.Generic;
using Vulpine.Character;

namespace Vulpine {
	/// <summary>
	/// A List of Limbs that are associated with a Character instance.
	/// </summary>
	[Serializable]
	public sealed class CharacterBoneList : List<Limb> {
		private Character.Character parent;

		private CharacterBoneList() { }
		/// <summary>
		/// Initializes a new CharacterBoneList with the provided context.
		/// </summary>
		public CharacterBoneList(Character.Character character) { this.parent = character; }
		/// <summary>
		/// Sets the Character that the CharacterBoneList is associated with.
		/// </summary>
		public void SetParent(Character.Character value) { parent = value; }
		/// <summary>
		/// Adds a Limb to the end of the provided DrawGroup.
		/// </summary>
		public void AddToDrawGroup(List<Limb> group, Limb limb) { AddToDrawGroup(group, group.Count, limb); }
		/// <summary>
		/// Inserts a Limb into an existing DrawGroup at the provided index.
		/// </summary>
		public void AddToDrawGroup(List<Limb> group, int index, Limb limb) {
			if(!group.Contains(limb))
				group.Add(limb);
			// A limb already in the group is moved to the index rather than added twice.
			if(group.IndexOf(limb) != index) {
				group.Remove(limb);
				group.Insert(Math.Min(index, group.Count), limb);
			}
		}
		/// <summary>
		/// Inserts a Limb into the appropriate DrawGroup on the appropriate side (front or back) of Character.
		/// </summary>
		public void AddDrawGroupMember(CharacterLayer layer, Limb limb) {
			AddToDrawGroup(this.parent.frontDrawGroups[(int)layer], limb);
			// The back view gets the limb at index 0 rather than the end, so its stacking order
			// within a layer runs opposite to the front view.
			AddToDrawGroup(this.parent.backDrawGroups[(int)layer], 0, limb);
		}
		/// <summary>
		/// Inserts a Limb appropriately into the proper DrawGroup and CharacterBoneList.
		/// </summary>
		public void Add(CharacterLayer layer, Limb limb) {
			limb.Parent = parent;
			base.Add(limb);
			AddDrawGroupMember(layer, limb);
			if (limb.LinkType == LinkType.Attachment && limb.Frame == null) {
				limb.Frame = new List<LimbFrame>();
				limb.Frame.Add(new LimbFrame(limb, true));
			}
			// Each limb reserves four vertex slots, filled with default values, at the end of the
			// array. For example, a character with 3 limbs grows from 12 to 16 entries.
			parent.isVertexCollectionUpdated = false;
			List<Vertex> temp = new List<Vertex>(parent.LocalVertList);
			temp.AddRange(new Vertex[4]);
			parent.LocalVertList = temp.ToArray();
		}
		/// <summary>
		/// Removes a Limb and all its children from the Character and its context, returning the number of 
		/// Limbs removed (including the subject).
		/// </summary>
		public int Remove(Limb limb) {
			// A limb with no root limb is treated as not attached, so nothing is removed and 0 is
			// returned.
			if(limb.rootLimb == null) return 0;
			int oldCount = parent.Limbs.Count;
			var group = limb.GetAllChildrenList();
			group.Add(limb);
			foreach(var l in group) {
				for(int i = 0; i < Character.Character.GroupCount; ++i) {
					if(parent.frontDrawGroups[i].Contains(l))parent.frontDrawGroups[i].Remove(l);
					if(parent.backDrawGroups[i].Contains(l))parent.backDrawGroups[i].Remove(l);
				}
				// The mirrored partner stays in the character but must no longer point at a
				// removed limb.
				if(l.pairLimb != null) l.pairLimb.pairLimb = null;
				base.Remove(l);
			}
			parent.isVertexCollectionUpdated = false;
			// The count comes from parent.Limbs before and after removal, not from the size of the
			// removed group.
			return oldCount - parent.Limbs.Count;
		}
	}
}
