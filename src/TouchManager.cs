/*
 * Tracks drags from touches or, without touch support, the left mouse button, as entries spread
 * over parallel lists that share an index. Update adds an entry when a touch begins and marks it
 * DRAGGING while it is held. It marks the entry ENDED on release, cancel or clock expiry, storing
 * the end position and duration. Entries remain until ClearDrag removes them. The lists are only
 * created in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchManager : SingletonMonoBehaviour<TouchManager>
{
	public enum DragPhaseEnum
	{
		BEGAN = 0,
		DRAGGING = 1,
		ENDED = 2
	}

	/// <summary>
	/// Limit given to each new ClockManager; Awake sets 999 until Setup overrides it.
	/// </summary>
	private float _maxTimeToInputDrag;

	/// <summary>
	/// Caps the stored entries, and also the touches handled per frame, at 1 by default.
	/// </summary>
	private float _maxTouchesToTrack;

	private List<DragPhaseEnum> _dragPhase;

	private List<Vector2> _dragStartPosition;

	private List<Vector2> _dragEndPosition;

	private List<ClockManager> _dragClock;

	private List<int> _dragTouchId;

	private List<float> _totalDragDuration;

	public List<DragPhaseEnum> DragPhase
	{
		get
		{
			return _dragPhase;
		}
	}

	public List<Vector2> DragStartPosition
	{
		get
		{
			return _dragStartPosition;
		}
	}

	public List<Vector2> DragEndPosition
	{
		get
		{
			return _dragEndPosition;
		}
	}

	public List<int> DragTouchId
	{
		get
		{
			return _dragTouchId;
		}
	}

	public void Setup(float maxTimeToInputDrag, float maxTouchesToTrack)
	{
		_maxTimeToInputDrag = maxTimeToInputDrag;
		_maxTouchesToTrack = maxTouchesToTrack;
	}

	/// <summary>
	/// Removes the entry from all six lists together so they stay aligned; later entries shift down
	/// by one, and an index past the end returns false.
	/// </summary>
	public bool ClearDrag(int index)
	{
		if (_dragTouchId.Count < index + 1)
		{
			return false;
		}
		_dragTouchId.RemoveAt(index);
		_dragStartPosition.RemoveAt(index);
		_dragEndPosition.RemoveAt(index);
		_dragPhase.RemoveAt(index);
		_dragClock.RemoveAt(index);
		_totalDragDuration.RemoveAt(index);
		return true;
	}

	public void Awake()
	{
		_maxTimeToInputDrag = 999f;
		_maxTouchesToTrack = 1f;
	}

	public void Start()
	{
		_dragTouchId = new List<int>();
		_dragStartPosition = new List<Vector2>();
		_dragEndPosition = new List<Vector2>();
		_dragPhase = new List<DragPhaseEnum>();
		_dragClock = new List<ClockManager>();
		_totalDragDuration = new List<float>();
	}

	public void Update()
	{
		if (Input.touchSupported)
		{
			if (Input.touchCount <= 0)
			{
				return;
			}
			int handledTouches = 0;
			for (int i = 0; i < Input.touchCount; i++)
			{
				// A touch that begins while the cap is reached is never stored, so its later
				// phases are ignored too.
				if (_dragTouchId.Count < _maxTouchesToTrack && Input.touches[i].phase == TouchPhase.Began)
				{
					_dragTouchId.Add(Input.touches[i].fingerId);
					_dragStartPosition.Add(Input.touches[i].position);
					// The end position stays zero until the drag ends.
					_dragEndPosition.Add(Vector2.zero);
					_dragPhase.Add(DragPhaseEnum.BEGAN);
					_dragClock.Add(new ClockManager(_maxTimeToInputDrag));
					_totalDragDuration.Add(0f);
					handledTouches++;
				}
				else if (_dragTouchId.Count > 0 && _dragTouchId.Contains(Input.touches[i].fingerId))
				{
					int dragIndex = _dragTouchId.IndexOf(Input.touches[i].fingerId);
					// An expired clock ends the drag even while the finger is still down.
					if (Input.touches[i].phase == TouchPhase.Ended || Input.touches[i].phase == TouchPhase.Canceled || (_dragClock.Count >= dragIndex && _dragClock[dragIndex] != null && _dragClock[dragIndex].Expired()))
					{
						// An ENDED entry is frozen; later phases of the same finger leave it
						// unchanged.
						if (_dragPhase.Count > dragIndex && _dragPhase[dragIndex] != DragPhaseEnum.ENDED)
						{
							_dragEndPosition[dragIndex] = Input.touches[i].position;
							_dragPhase[dragIndex] = DragPhaseEnum.ENDED;
							if (_dragClock[dragIndex] != null)
							{
								_totalDragDuration[dragIndex] = _dragClock[dragIndex].CurrentTimer();
							}
							// The cleared clock means the duration now lives in
							// _totalDragDuration.
							_dragClock[dragIndex] = null;
						}
					}
					else if (_dragPhase.Count > dragIndex && _dragPhase[dragIndex] != DragPhaseEnum.ENDED)
					{
						_dragPhase[dragIndex] = DragPhaseEnum.DRAGGING;
					}
					handledTouches++;
				}
				// Both new and continuing touches count toward this per-frame limit.
				if (handledTouches >= _maxTouchesToTrack)
				{
					break;
				}
			}
			return;
		}
		Vector2 mousePosition = Input.mousePosition;
		// In mouse mode there is only entry 0, ended by button release or clock expiry.
		if (Input.GetMouseButtonUp(0) || (_dragClock.Count > 0 && _dragClock[0] != null && _dragClock[0].Expired()))
		{
			if (_dragPhase.Count > 0 && _dragPhase[0] != DragPhaseEnum.ENDED)
			{
				_dragEndPosition[0] = mousePosition;
				_dragPhase[0] = DragPhaseEnum.ENDED;
				if (_dragClock[0] != null)
				{
					_totalDragDuration[0] = _dragClock[0].CurrentTimer();
				}
				_dragClock[0] = null;
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			// Entry 0 uses id 1, and a new press throws until ClearDrag(0) has removed the
			// previous entry.
			if (_dragTouchId.Count > 0)
			{
				throw new ApplicationException("DragTrackingNotCleared");
			}
			_dragTouchId.Add(1);
			_dragStartPosition.Add(mousePosition);
			_dragEndPosition.Add(Vector2.zero);
			_dragPhase.Add(DragPhaseEnum.BEGAN);
			_dragClock.Add(new ClockManager(_maxTimeToInputDrag));
			_totalDragDuration.Add(0f);
		}
		else if (Input.GetMouseButton(0) && _dragPhase.Count > 0 && _dragPhase[0] != DragPhaseEnum.ENDED)
		{
			_dragPhase[0] = DragPhaseEnum.DRAGGING;
		}
	}

	public float GetDragDuration(int index)
	{
		// Gives the stored total for an ended drag, the running clock for an active one, and 0
		// otherwise.
		if (_dragPhase.Count >= index + 1)
		{
			if (_dragPhase[index].Equals(DragPhaseEnum.ENDED))
			{
				return _totalDragDuration[index];
			}
			if (_dragClock[index] != null)
			{
				return _dragClock[index].CurrentTimer();
			}
		}
		return 0f;
	}

	public Vector2 GetCurrentDragVector(int index)
	{
		if (_dragPhase.Count >= index + 1)
		{
			if (_dragPhase[index].Equals(DragPhaseEnum.ENDED))
			{
				return _dragEndPosition[index] - _dragStartPosition[index];
			}
			// The vector runs from the start position to the live pointer, e.g. start (100,50) and
			// pointer (130,90) give (30,40). A finger no longer present reads as zero.
			return GetCurrentPosition(index) - _dragStartPosition[index];
		}
		return Vector2.zero;
	}

	public Vector2 GetCurrentPosition(int index)
	{
		if (Input.touchSupported)
		{
			if (_dragTouchId.Count >= index + 1)
			{
				// The entry's touch is matched by fingerId, not by its position in Input.touches.
				for (int i = 0; i < Input.touchCount; i++)
				{
					if (Input.touches[i].fingerId == _dragTouchId[index])
					{
						return Input.touches[i].position;
					}
				}
			}
		}
		else if (_dragTouchId.Count >= index + 1)
		{
			return Input.mousePosition;
		}
		return Vector2.zero;
	}
}
