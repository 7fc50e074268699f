/*
 * Lays out a tree of widgets in their parents' local space. Listen feeds transform values and
 * every inspector setting to ChangeListener objects whose callbacks mark the shared
 * SpriteGUIController dirty. UpdateLayout walks the hierarchy top-down: it copies the parent's
 * layer, rescales the widget against a target size (UpdateNormalization), positions it against its
 * parent's bounds (UpdateAlignment), lays out each child widget, and then lines the children up
 * along one axis (UpdateDistribution). Bounds come from the MeshFilter's shared mesh or, with no
 * mesh, from NonmeshBounds. DetectCollision tests a ray against a mesh collider or the bounds and
 * can reject transparent texels.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Beldero;
using Beldero.Utils;

[ExecuteInEditMode]
public class SpriteGUIWidget : MonoBehaviour
{
	/// <summary>
	/// Chooses how UpdateNormalization applies the target/own size ratios: Fit scales each axis by
	/// its own ratio, Width and Height apply one axis's ratio to both, and FitAspect takes the
	/// smaller ratio so the widget fits inside the target.
	/// </summary>
	public enum FitRules {
		Width,
		Height,
		Fit,
		FitAspect
	};


	/// <summary>
	/// When set, UpdateNormalization takes units, fit rule and scale from this widget. A template
	/// unit of None falls back to this widget's own unit, and the template scale is multiplied
	/// component-wise by this NormalizationScale.
	/// </summary>
	public SpriteGUIWidget NormalizationRuleTemplate;
	public CoordinateUnits NormalizationUnitX;
	public CoordinateUnits NormalizationUnitY;
	public FitRules NormalizationFit = FitRules.FitAspect;
	public Vector2 NormalizationScale = Vector2.one;
	public bool NormalizationFlipXY;

	/// <summary>
	/// Anchor on the parent's bounds used by UpdateAlignment: Start is the min edge, Middle the
	/// center and End the max edge. Origin has no case there, so it anchors at 0, the parent's
	/// local origin.
	/// </summary>
	public enum Alignments {
		None,
		Origin,
		Start,
		Middle,
		End,
	}

	public Alignments AlignmentX;
	public Alignments AlignmentY;
	public Vector2 AlignmentOffset = Vector2.zero;
	public CoordinateUnits AlignmentUnitsX;
	public CoordinateUnits AlignmentUnitsY;
	/// <summary>
	/// When set, the Origin fraction of the widget's own scaled bounds, rather than its pivot, is
	/// placed on the aligned coordinate: 0 puts the min edge there, 0.5 the center and 1 the max
	/// edge.
	/// </summary>
	public bool UseOriginX;
	public bool UseOriginY;
	public Vector2 Origin = Vector2.zero;

	public enum DistributeAxes {
		None,
		X,
		Y
	};

	/// <summary>
	/// Start, Middle and End pack the children against the min edge, center or max edge of this
	/// widget. Distribute puts the leftover space only between children; Spread also puts a gap
	/// before the first child and after the last.
	/// </summary>
	public enum DistributeModes {
		None,
		Start,
		Middle,
		End,
		Distribute,
		Spread
	}

	public DistributeAxes DistributeAxis;
	public DistributeModes DistributeMode;

	/// <summary>
	/// When set, UpdateNormalization writes the target size into NonmeshBounds instead of changing
	/// localScale.
	/// </summary>
	public bool NormalizeBounds;
	public Bounds NonmeshBounds;

	/// <summary>
	/// All listeners but parent_listener call OnSomethingChanged.
	/// </summary>
	ChangeListener<Vector3> position_listener;
	ChangeListener<Vector3> scale_listener;
 	ChangeListener<Transform> parent_listener;
 	ChangeListener<int> childcount_listener;
	ChangeListener<SpriteGUIWidget> NormalizationRuleTemplate_listener;
	ChangeListener<CoordinateUnits> NormalizationUnitX_listener;
	ChangeListener<CoordinateUnits> NormalizationUnitY_listener;
	ChangeListener<FitRules> NormalizationFit_listener;
	ChangeListener<Vector2> NormalizationScale_listener;
	ChangeListener<bool> NormalizationFlipXY_listener;
	ChangeListener<Alignments> AlignmentX_listener;
	ChangeListener<Alignments> AlignmentY_listener;
	ChangeListener<CoordinateUnits> AlignmentUnitsX_listener;
	ChangeListener<CoordinateUnits> AlignmentUnitsY_listener;
	ChangeListener<Vector2> AlignmentOffset_listener;
	ChangeListener<bool> UseOriginX_listener;
	ChangeListener<bool> UseOriginY_listener;
	ChangeListener<Vector2> Origin_listener;
	ChangeListener<bool> NormalizeBounds_listener;
	ChangeListener<Bounds> NonmeshBounds_listener;
	ChangeListener<DistributeAxes> DistributeAxis_listener;
	ChangeListener<DistributeModes> DistributeMode_listener;
	bool listeners_initialized;

	void InitListener<T>(ref ChangeListener<T> listener, System.Action on_change) {
		if (listener == null) {
			listener = new ChangeListener<T>(on_change);
		}
	}

	void InitListeners() {
		InitListener<Vector3>(ref this.position_listener, OnSomethingChanged);
		InitListener<Vector3>(ref this.scale_listener, OnSomethingChanged);
 		InitListener<Transform>(ref this.parent_listener, OnParentChanged);
 		InitListener<int>(ref this.childcount_listener, OnSomethingChanged);
		InitListener<SpriteGUIWidget>(ref this.NormalizationRuleTemplate_listener, OnSomethingChanged);
		InitListener<CoordinateUnits>(ref this.NormalizationUnitX_listener, OnSomethingChanged);
		InitListener<CoordinateUnits>(ref this.NormalizationUnitY_listener, OnSomethingChanged);
		InitListener<FitRules>(ref this.NormalizationFit_listener, OnSomethingChanged);
		InitListener<Vector2>(ref this.NormalizationScale_listener, OnSomethingChanged);
		InitListener<bool>(ref this.NormalizationFlipXY_listener, OnSomethingChanged);
		InitListener<Alignments>(ref this.AlignmentX_listener, OnSomethingChanged);
		InitListener<Alignments>(ref this.AlignmentY_listener, OnSomethingChanged);
		InitListener<CoordinateUnits>(ref this.AlignmentUnitsX_listener, OnSomethingChanged);
		InitListener<CoordinateUnits>(ref this.AlignmentUnitsY_listener, OnSomethingChanged);
		InitListener<Vector2>(ref this.AlignmentOffset_listener, OnSomethingChanged);
		InitListener<bool>(ref this.UseOriginX_listener, OnSomethingChanged);
		InitListener<bool>(ref this.UseOriginY_listener, OnSomethingChanged);
		InitListener<Vector2>(ref this.Origin_listener, OnSomethingChanged);
		InitListener<DistributeAxes>(ref this.DistributeAxis_listener, OnSomethingChanged);
		InitListener<DistributeModes>(ref this.DistributeMode_listener, OnSomethingChanged);
		InitListener<bool>(ref this.NormalizeBounds_listener, OnSomethingChanged);
		InitListener<Bounds>(ref this.NonmeshBounds_listener, OnSomethingChanged);
		this.listeners_initialized = true;
	}

	void Listen() {
		if (!listeners_initialized) {
			InitListeners();
		}
		try {
			Transform transform = base.transform;
			this.position_listener.Update(transform.localPosition);
			this.scale_listener.Update(transform.localScale);
 			this.parent_listener.Update(transform.parent);
 			this.childcount_listener.Update(transform.childCount);
 			this.NormalizationRuleTemplate_listener.Update(NormalizationRuleTemplate);
 			this.NormalizationUnitX_listener.Update(NormalizationUnitX);
 			this.NormalizationUnitY_listener.Update(NormalizationUnitY);
 			this.NormalizationFit_listener.Update(NormalizationFit);
 			this.NormalizationScale_listener.Update(NormalizationScale);
 			this.NormalizationFlipXY_listener.Update(NormalizationFlipXY);
 			this.AlignmentX_listener.Update(AlignmentX);
 			this.AlignmentY_listener.Update(AlignmentY);
 			this.AlignmentUnitsX_listener.Update(AlignmentUnitsX);
 			this.AlignmentUnitsY_listener.Update(AlignmentUnitsY);
 			this.AlignmentOffset_listener.Update(AlignmentOffset);
 			this.UseOriginX_listener.Update(UseOriginX);
 			this.UseOriginY_listener.Update(UseOriginY);
 			this.Origin_listener.Update(Origin);
 			this.DistributeAxis_listener.Update(DistributeAxis);
 			this.DistributeMode_listener.Update(DistributeMode);
 			this.NormalizeBounds_listener.Update(NormalizeBounds);
 			this.NonmeshBounds_listener.Update(NonmeshBounds);
		}
		catch (NullReferenceException e) {
			// Makes the next Listen run InitListeners again, so any listener still null gets
			// created; the exception is logged, not rethrown.
			this.listeners_initialized = false;
			Debug.LogException(e);
		}
 	}

	void OnSomethingChanged()
	{
		MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
	}

	/// <summary>
	/// this_parent_widget is assigned only here. Normalization, alignment and distribution all
	/// return early while it is null, so they skip a widget whose parent has no SpriteGUIWidget.
	/// </summary>
	void OnParentChanged()
	{
		this_parent = transform.parent;
		if (this_parent != null) {
			this_parent_widget = this_parent.GetComponent<SpriteGUIWidget>();
		}
		else {
			this_parent_widget = null;
		}
		MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
	}

	public void SetBounds(Vector3 center, Vector3 size) {
		this.SetBounds(new Bounds(center,size));
	}

	/// <summary>
	/// NonmeshBounds is what GetBounds returns only while the MeshFilter has no shared mesh.
	/// </summary>
	public void SetBounds(Bounds new_bounds) {
		NonmeshBounds = new_bounds;
		MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
	}

	/// <summary>
	/// Returns local, unscaled bounds. If the GameObject has no MeshFilter, one is added, so
	/// calling this can change the GameObject.
	/// </summary>
	public Bounds GetBounds() {
		if (mesh_filter == null) {
			mesh_filter = gameObject.GetComponent<MeshFilter>();
			if (mesh_filter == null) {
				mesh_filter = gameObject.AddComponent<MeshFilter>();
			}
		}
		if (mesh_filter.sharedMesh == null) {
			return NonmeshBounds;
		}
		return mesh_filter.sharedMesh.bounds;
	}

	/// <summary>
	/// Scales min and max component-wise, giving the extent around the pivot in the parent's units.
	/// For example, bounds (-1,-1) to (1,1) with scale (2,3) become (-2,-3) to (2,3).
	/// </summary>
	public Bounds GetScaledBounds() {
		Bounds bounds = GetBounds();
		Vector3 localScale = transform.localScale;
		bounds.min = Vector3.Scale(bounds.min,localScale);
		bounds.max = Vector3.Scale(bounds.max,localScale);
		return bounds;
	}

	void OnDrawGizmosSelected() {
		Bounds bounds = GetBounds();
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.green.SetA(0.5f);
		Gizmos.DrawWireCube(bounds.center, bounds.size);
		Gizmos.matrix = Matrix4x4.identity;
	}

	void OnEnable()
	{
		InitListeners();
		Listen();
	}

	/// <summary>
	/// Turns off any Collider on the widget, then listens once and lays out this widget and its
	/// child widgets.
	/// </summary>
	void Start()
	{
		if (GetComponent<Collider>() != null) {
			GetComponent<Collider>().enabled = false;
		}
		Listen();
		UpdateLayout();
	}

	void Update()
	{
		// Polls in a player build or in play mode; in the editor outside play mode this Update
		// does not listen.
		if (!Application.isEditor || Application.isPlaying) {
			Listen();
		}
	}

	/// <summary>
	/// Depth first, reaching only descendants linked by a chain of SpriteGUIWidget children; a
	/// child without the component ends that branch.
	/// </summary>
	public void ListenRecursive()
	{
		Listen();
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			SpriteGUIWidget child_widget = transform.GetChild(i).GetComponent<SpriteGUIWidget>();
			if (child_widget == null) {
				continue;
			}
			child_widget.ListenRecursive();
		}
	}

	/// <summary>
	/// The order matters. Normalization sets localScale before alignment reads the scaled bounds,
	/// and children are laid out before distribution, so distribution stacks them at their new
	/// scales. An inactive or disabled widget skips its whole subtree.
	/// </summary>
	public void UpdateLayout()
	{
		if (!gameObject.activeInHierarchy) {
			return;
		}
		if (!enabled) {
			return;
		}

		if (transform.parent != null) {
			// The widget always takes its parent's layer; a widget at the scene root keeps its own.
			int parentLayer = transform.parent.gameObject.layer;
			if (parentLayer != gameObject.layer) {
				gameObject.layer = parentLayer;
			}
		}
		UpdateNormalization();
		UpdateAlignment();

		{
			// Both an axis and a mode are needed. With either one at None, the children are still
			// laid out but not stacked.
			bool distribute = (DistributeAxis != DistributeAxes.None && DistributeMode != DistributeModes.None);
			if (distribute) {
				// Each widget has its own lists, so a child that distributes its own children in
				// the recursive call below leaves this widget's lists alone.
				wrk_child_wdigets.Clear();
				wrk_child_positions.Clear();
			}
			int childCount = transform.childCount;
			for (int i = 0; i < childCount; i++) {
				SpriteGUIWidget child_widget = transform.GetChild(i).GetComponent<SpriteGUIWidget>();
				if (child_widget == null) {
					continue;
				}
				child_widget.UpdateLayout();
				if (distribute) {
					wrk_child_wdigets.Add(child_widget);
				}
			}
			if (distribute) {
				UpdateDistribution();
			}
		}
	}

	/// <summary>
	/// Stacks children in name order rather than sibling order.
	/// </summary>
	void UpdateDistribution() {
		if (this_parent_widget == null) {
			return;
		}
		int childCount = wrk_child_wdigets.Count;
		if (childCount == 0) {
			return;
		}

		wrk_child_wdigets.Sort(
			delegate(SpriteGUIWidget widgetA, SpriteGUIWidget widgetB)
			{
				return widgetA.name.CompareTo(widgetB.name);
			}
			);

		Bounds my_bounds = GetBounds();

		// distribute is done in local space

		int axis = 0;
		if (DistributeAxis == DistributeAxes.Y) {
			axis = 1;
		}

		float pivot = 0;

		for (int i = 0; i < wrk_child_wdigets.Count; i++) {

			Bounds scaled_bounds = wrk_child_wdigets[i].GetScaledBounds();

			// Offset that puts this child's min edge at the running pivot. For example, sizes 2
			// and 3 with min -1 and -1.5 give offsets 1 and 3.5, and the pivot ends at 5.
			wrk_child_positions.Add(pivot - scaled_bounds.min[axis]);

			pivot += scaled_bounds.size[axis];
		}
		// pivot position is now the size of all scaled bounds added together

		float position = 0f;

		float step=0f;


		// position is where the row starts. With my bounds from -5 to 5 and a total of 5, Start
		// gives -5, Middle -2.5 and End 0.
		switch(DistributeMode) {
			case DistributeModes.Start:
				position = my_bounds.min[axis];
				break;
			case DistributeModes.Middle:
				position = my_bounds.center[axis] - pivot*0.5f;
				break;
			case DistributeModes.End:
				position = my_bounds.max[axis] - pivot;
				break;
			case DistributeModes.Distribute:
				if (childCount == 1) {
					position = my_bounds.center[axis] - pivot*0.5f;
				}
				else {
					// Splits the leftover space into childCount-1 gaps. With size 10, a total of 5
					// and two children, the step is 5, so the last child's max edge lands on my
					// max edge. A single child is centered instead, which avoids dividing by zero.
					step = (my_bounds.size[axis] - pivot) / (childCount-1);
					position = my_bounds.min[axis];
				}
				break;
			case DistributeModes.Spread:
				if (childCount == 1) {
					position = my_bounds.center[axis] - pivot*0.5f;
				}
				else {
					// Uses childCount+1 gaps, so the row gets one gap at each end; with size 10, a
					// total of 5 and two children, the step is 5/3.
					step = (my_bounds.size[axis] - pivot) / (childCount+1);
					position = my_bounds.min[axis] + step;
				}
				break;
		}

		for (int i = 0; i < childCount; i++) {
			Transform child_transform = wrk_child_wdigets[i].transform;
			Vector3 localPosition = child_transform.localPosition;
			Vector3 newLocalPosition = localPosition;

			// Only the distribution axis is written; the other coordinates keep what alignment
			// set.
			newLocalPosition[axis] = wrk_child_positions[i] + position;

			if (newLocalPosition != localPosition) {
				child_transform.localPosition = newLocalPosition;
			}

			position += step;
		}

	}


	/// <summary>
	/// For example, bounds with min -1 and size 2 and Origin.x 0 give x+1, so the min edge sits at
	/// x. z is kept.
	/// </summary>
	public void SetPosWithOrigin(float x, float y) {
		Bounds scaledBounds = GetScaledBounds();
		if (UseOriginX) {
			x -= scaledBounds.size.x * Origin.x + scaledBounds.min.x;
		}
		if (UseOriginY) {
			y -= scaledBounds.size.y * Origin.y + scaledBounds.min.y;
		}
		Vector3 newPosition = new Vector3(x, y, transform.localPosition.z);
		if (newPosition != transform.localPosition) {
			transform.localPosition = newPosition;
		}
	}

	/// <summary>
	/// The parent's unscaled GetBounds is measured in the same local space as this localPosition,
	/// so no parent scale is applied. For example, End with parent max.x 5 and an offset of -0.1 in
	/// Parent units on a parent 10 wide gives 4. UseOriginX with Origin.x 1 on own bounds min -1,
	/// size 2 then gives 3, which puts the right edge at 4.
	/// </summary>
	void UpdateAlignment() {
		if (this_parent_widget == null) {
			return;
		}
		if (AlignmentX == Alignments.None &&
			AlignmentY == Alignments.None
		) {
			return;
		}


		Bounds parentBounds = this_parent_widget.GetBounds();
		Bounds rootBounds = MonoBehaviourSingleton<SpriteGUIController>.Instance.root_widget.GetBounds();
		Bounds myBounds = GetScaledBounds();


		// Only the size is swapped and the center is kept, so Self offsets and the origin shift
		// use the swapped width and height.
		if (NormalizationFlipXY) {
			FlipBoundsXY(ref myBounds);
		}


		Vector3 newPosition = transform.localPosition;


		if (AlignmentX != Alignments.None) {
			float x = 0f;
			switch (AlignmentX) {
			case Alignments.Start:
				x = parentBounds.min.x;
				break;
			case Alignments.Middle:
				x = parentBounds.center.x;
				break;
			case Alignments.End:
				x = parentBounds.max.x;
				break;
			}
			// In offset units, None drops the offset and Pixel has no case, so the offset is used
			// as given. Self, Parent and Screen multiply it by the own, parent or root widget
			// size.
			float xDelta = AlignmentOffset.x;
			switch (AlignmentUnitsX) {
			case CoordinateUnits.None:
				xDelta = 0f;
				break;
			case CoordinateUnits.Millimeter:
				// PixelsPerCm * 0.1 gives pixels per millimetre, as in UpdateNormalization.
				xDelta *= PlatformUtils.PixelsPerCm * .1f;
				break;
			case CoordinateUnits.Self:
				xDelta *= myBounds.size.x;
				break;
			case CoordinateUnits.Parent:
				xDelta *= parentBounds.size.x;
				break;
			case CoordinateUnits.Screen:
				xDelta *= rootBounds.size.x;
				break;
			}
			x += xDelta;

			if (UseOriginX) {
				x += -myBounds.size.x * Origin.x - myBounds.min.x;
			}

			newPosition.x = x;
		}


		if (AlignmentY != Alignments.None) {
			float y = 0f;
			switch (AlignmentY) {
			case Alignments.Start:
				y = parentBounds.min.y;
				break;
			case Alignments.Middle:
				y = parentBounds.center.y;
				break;
			case Alignments.End:
				y = parentBounds.max.y;
				break;
			}
			float yDelta = AlignmentOffset.y;
			switch (AlignmentUnitsY) {
			case CoordinateUnits.None:
				yDelta = 0f;
				break;
			case CoordinateUnits.Millimeter:
				yDelta *= PlatformUtils.PixelsPerCm * .1f;
				break;
			case CoordinateUnits.Self:
				yDelta *= myBounds.size.y;
				break;
			case CoordinateUnits.Parent:
				yDelta *= parentBounds.size.y;
				break;
			case CoordinateUnits.Screen:
				yDelta *= rootBounds.size.y;
				break;
			}
			y += yDelta;

			if (UseOriginY) {
				y += -myBounds.size.y * Origin.y - myBounds.min.y;
			}

			newPosition.y = y;
		}

		if (newPosition != transform.localPosition) {
			transform.localPosition = newPosition;
		}
	}

	/// <summary>
	/// The target per axis is 1 for Pixel, PixelsPerCm*0.1 for Millimeter, the parent widget's size
	/// for Parent and the root widget's size for Screen; None and Self keep the own size, so that
	/// ratio is 1. For example, own bounds 4x2 and Parent units on an 8x8 parent under FitAspect
	/// give ratios 2 and 4, so both scale components become 2 times NormalizationScale.
	/// </summary>
	void UpdateNormalization()
	{
		if (this_parent_widget == null) {
			return;
		}
		CoordinateUnits NormalizationUnitX = this.NormalizationUnitX;
		CoordinateUnits NormalizationUnitY = this.NormalizationUnitY;
		FitRules NormalizationFit = this.NormalizationFit;
		Vector2 NormalizationScale = this.NormalizationScale;
		if (NormalizationRuleTemplate != null) {
			NormalizationUnitX = this.NormalizationRuleTemplate.NormalizationUnitX;
			NormalizationUnitY = this.NormalizationRuleTemplate.NormalizationUnitY;
			NormalizationFit = this.NormalizationRuleTemplate.NormalizationFit;
			NormalizationScale = this.NormalizationRuleTemplate.NormalizationScale;
			if (NormalizationUnitX == CoordinateUnits.None) {
				NormalizationUnitX = this.NormalizationUnitX;
			}
			if (NormalizationUnitY == CoordinateUnits.None) {
				NormalizationUnitY = this.NormalizationUnitY;
			}
			NormalizationScale.Scale(this.NormalizationScale);
		}
		if (NormalizationUnitX == CoordinateUnits.None && NormalizationUnitY == CoordinateUnits.None) {
			return;
		}
		Vector3 scale = transform.localScale;
		// Starts from NormalizationScale rather than the current localScale, and GetBounds is
		// unscaled, so repeated layouts give the same result. z is kept.
		Vector3 newScale = new Vector3(NormalizationScale.x,NormalizationScale.y,scale.z);
		Bounds bounds = GetBounds();
		float myX = bounds.size.x;
		float myY = bounds.size.y;
		// With the flip, the X target is measured against the own Y size, and the result lands in
		// scale.y after the second swap below; newX and newY are not swapped.
		if (NormalizationFlipXY) {
			FlipVars(ref newScale.x, ref newScale.y);
			FlipVars(ref myX, ref myY);
		}
		// Taking the own size as 1 makes each ratio equal to the target size, so the result is the
		// wanted bounds size and not a scale factor.
		if (NormalizeBounds) {
			myX = 1f;
			myY = 1f;
		}

		float newX = myX;
		float newY = myY;
		float pixelScale = 1f;
		Bounds minBounds;
        switch (NormalizationUnitX) {
            case CoordinateUnits.Pixel:
                newX = 1f;
                break;
            case CoordinateUnits.Millimeter:
                pixelScale = PlatformUtils.PixelsPerCm * .1f;
                newX = pixelScale;
                break;
            case CoordinateUnits.Parent:
			if (this_parent_widget != null) {
				minBounds = this_parent_widget.GetBounds();
				newX = minBounds.size.x;
			}
                break;
			case CoordinateUnits.Screen:
				minBounds = MonoBehaviourSingleton<SpriteGUIController>.Instance.root_widget.GetBounds();
				newX = minBounds.size.x;
				break;
        }
        switch (NormalizationUnitY) {
            case CoordinateUnits.Pixel:
                newY = 1f;
                break;
            case CoordinateUnits.Millimeter:
                pixelScale = PlatformUtils.PixelsPerCm * 0.1f;
                newY = pixelScale;
                break;
            case CoordinateUnits.Parent:
			if (this_parent_widget != null) {
				minBounds = this_parent_widget.GetBounds();
				newY = minBounds.size.y;
			}
                break;
            case CoordinateUnits.Screen:
                minBounds = MonoBehaviourSingleton<SpriteGUIController>.Instance.root_widget.GetBounds();
				newY = minBounds.size.y;
                break;
        }
        switch (NormalizationFit) {
            case FitRules.Fit:
                if (myX > float.Epsilon) {
                    newScale.x *= (newX / myX);
                }
                if (myY > float.Epsilon) {
                    newScale.y *= (newY / myY);
                }
                break;
            case FitRules.Width:
                if (myX > float.Epsilon) {
                    pixelScale = (newX / myX);
                    newScale.x *= pixelScale;
                    newScale.y *= pixelScale;
                }
                break;
            case FitRules.Height:
                if (myY > float.Epsilon) {
                    pixelScale = (newY / myY);
                    newScale.x *= pixelScale;
                    newScale.y *= pixelScale;
                }
                break;
            case FitRules.FitAspect:
                if (myX > float.Epsilon && myY > float.Epsilon) {
                    pixelScale = Mathf.Min((newX / myX), (newY / myY));
                } else if (myX > float.Epsilon) {
                    pixelScale = (newX / myX);
                } else if (myY > float.Epsilon) {
                    pixelScale = (newY / myY);
                } else {
                    pixelScale = 1f;
                }
                newScale.x *= pixelScale;
                newScale.y *= pixelScale;
                break;
        }

		if (NormalizationFlipXY) {
			FlipVars(ref newScale.x, ref newScale.y);
		}


		if (NormalizeBounds == false) {
			if (scale != newScale) {
				transform.localScale = newScale;
			}
		}
		else {
			Bounds newBounds = new Bounds(
				bounds.center,
				new Vector3(newScale.x, newScale.y, bounds.size.z)
				);
			if (bounds != newBounds) {
				SetBounds(newBounds);
			}
		}

	}



	static void FlipVars<T>(ref T a, ref T b) {
		T wrk = a; a = b; b = wrk;
	}

	static void FlipBoundsXY(ref Bounds b) {
		Vector3 v = b.size;
		float wrk = v.x;
		v.x = v.y;
		v.y = wrk;
		b.size = v;
	}

	/// <summary>
	/// Normalization has no case for Self, so Self keeps the own size there. Alignment has no case
	/// for Pixel, so a Pixel offset is used unscaled.
	/// </summary>
	public enum CoordinateUnits {
		None,
		Pixel,
		Millimeter,
		Self,
		Parent,
		Screen
	}
	public enum CollisionModes {
		None,
		Geometry,
		Transparency
	}
	public CollisionModes CollisionMode = CollisionModes.Transparency;
	/// <summary>
	/// Geometry accepts any hit inside the shape. Transparency also needs an enabled Renderer and,
	/// when the main texture is a Texture2D, an alpha of at least 0.25 at the hit point.
	/// </summary>
	public bool DetectCollision(Ray ray, float distance) {
		if (CollisionMode == CollisionModes.None) {
			return false;
		}
		if (!gameObject.activeInHierarchy) {
			return false;
		}

		// The ray is moved into local space so it can be compared with NonmeshBounds coordinates;
		// the MeshCollider takes the world ray.
		Ray worldRay = ray;
		Matrix4x4 matrix = transform.worldToLocalMatrix;
		ray.origin      = matrix.MultiplyPoint(ray.origin);
		ray.direction   = matrix.MultiplyVector(ray.direction);

		Vector2 textureCoord;

		// Without a MeshCollider, only the local ray origin's x and y are tested against the
		// bounds; direction and distance go unused.
		MeshCollider meshCollider = this.GetComponent<Collider>() as MeshCollider;
		if (meshCollider != null) {
			RaycastHit raycastHit;
			if (!meshCollider.Raycast(worldRay, out raycastHit, distance)) {
				return false;
			}
			textureCoord = raycastHit.textureCoord;
		}
		else {
			Bounds bounds = GetBounds();
			Vector3 pos = ray.origin;
			// Gives the fraction across the bounds. For example, bounds from (-1,-1) of size (2,2)
			// and a local origin at (0.5, 0) give (0.75, 0.5); values outside 0..1 miss.
			textureCoord.x = (pos.x - bounds.min.x) / bounds.size.x;
			textureCoord.y = (pos.y - bounds.min.y) / bounds.size.y;
			if (textureCoord.x < 0f || textureCoord.x > 1f || textureCoord.y < 0f || textureCoord.y > 1f) {
				return false;
			}
		}

		if (CollisionMode == CollisionModes.Transparency) {
			Renderer renderer = this.GetComponent<Renderer>();
			if (renderer == null) {
				return false;
			}
			if (!renderer.enabled) {
				return false;
			}
			Material material = renderer.sharedMaterial;
			Texture2D texture = (material != null ? material.mainTexture as Texture2D : null);
			if (texture != null) {
				// An unreadable texture throws UnityException; it is logged in debug builds, and
				// the hit still counts.
				try {
					Color pixel = texture.GetPixelBilinear(textureCoord.x, textureCoord.y);
					if (pixel.a < 0.25f) {
						return false;
					}
				} catch (UnityException) {
					if (Debug.isDebugBuild) {
						Debug.LogError(string.Format("GUI widget selection failed: {0} has unreadable texture {1}", this.name, texture.name));
					}
				}
			}
		}
		return true;
	}

 	Transform this_parent = null;
	SpriteGUIWidget this_parent_widget = null;
	MeshFilter mesh_filter = null;
	/// <summary>
	/// Per-widget work lists, cleared by UpdateLayout before each distribution pass.
	/// </summary>
	List<SpriteGUIWidget> wrk_child_wdigets = new List<SpriteGUIWidget>();
	List<float> wrk_child_positions = new List<float>();
}
