/*
 * Runs a three-chest horizontal carousel. OnEndDrag turns a horizontal swipe into a target x
 * position and the next chest index. Update then moves the strip toward that target at scrollSpeed
 * per second, resizing the chests as it goes. When the target is reached, Update saves the new
 * pick into chestPick and LuckyChest.chestPick. Chest 1 sits at x 500, chest 2 at 0 and chest 3 at
 * -500. The open button is disabled while the strip moves.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LuckyChestScroll : MonoBehaviour, IDragHandler, IEndDragHandler {

	/// <summary>
	/// Measured in local units per second. With the default 0 the strip does not move.
	/// </summary>
	public float scrollSpeed = 0;

	enum DraggedDirection{
		Up,
		Down,
		Right,
		Left
	}

	/// <summary>
	/// Chests are matched by name, "Chest" plus their index, in ScaleChest.
	/// </summary>
	public GameObject[] chestGameObject;

	//Chest selection
	private int chestPick = 2;

	//Scroll
	private float currentPosX;
	private RectTransform myRectTransform;
	private string direction;
	/// <summary>
	/// The chest the strip is moving toward. It becomes chestPick when the move ends.
	/// </summary>
	private int nextChest = 0;
	private float maxPosX;
	private float minPosX;
	/// <summary>
	/// The target x position: 500, 0 or -500.
	/// </summary>
	private float chestMoveTo;
	/// <summary>
	/// While this is true, OnEndDrag ignores new swipes and Update keeps moving the strip.
	/// </summary>
	private bool isMoving = false;
	private LuckyChest luckyChest;

	private DraggedDirection swipe;

	public GameObject ButtonOpen;

	// Use this for initialization
	void Start () {
		myRectTransform = GetComponent<RectTransform> ();

		minPosX = -510;
		maxPosX = 510;

		luckyChest = FindObjectOfType<LuckyChest> ();

		// Starts LuckyChest on the middle chest, matching chestPick 2.
		luckyChest.chestPick = chestPick;

	}
	
	// Update is called once per frame
	void Update () {

		if (isMoving) {

			if (swipe == DraggedDirection.Left) {

				if (transform.localPosition.x > chestMoveTo) {
					ScaleChest ();
					// The position is not clamped, so the strip stops at or past chestMoveTo by up
					// to one frame's step. At speed 1000 and 0.016 s per frame, that step is 16
					// units.
					transform.localPosition = new Vector3(myRectTransform.localPosition.x - scrollSpeed * Time.deltaTime, myRectTransform.transform.localPosition.y, myRectTransform.transform.localPosition.z);

				} else {
					// Saving the pick and turning the button back on happen only here, once the
					// move is over.
					isMoving = false;
					chestPick = nextChest;
					luckyChest.chestPick = chestPick;
					ButtonOpen.GetComponent<Button>().enabled = true;
				}


			} else if (swipe == DraggedDirection.Right) {

				if (transform.localPosition.x < chestMoveTo) {
					ScaleChest ();
					transform.localPosition = new Vector3(myRectTransform.localPosition.x + scrollSpeed * Time.deltaTime, myRectTransform.transform.localPosition.y, myRectTransform.transform.localPosition.z);

				} else {
					isMoving = false;
					chestPick = nextChest;
					luckyChest.chestPick = chestPick;
					ButtonOpen.GetComponent<Button>().enabled = true;
				}
			}
		}

	}

	/// <summary>
	/// Each frame of a move, the incoming chest grows toward 1.5 and the outgoing one shrinks
	/// toward 1, at 1 unit of scale per second. Only x and y change.
	/// </summary>
	bool ScaleChest()
	{
		if (chestGameObject.Length < 0) {
			return false;
		}

		float zoomSpeed = 1f;
		foreach (GameObject chest in chestGameObject) {
			//chest to zoom out
			if (chest.name == "Chest" + nextChest) {
				if (chest.transform.localScale.x < 1.5f) {
					chest.transform.localScale = new Vector3 (chest.transform.localScale.x + zoomSpeed * Time.deltaTime, chest.transform.localScale.y + zoomSpeed * Time.deltaTime, chest.transform.localScale.z);	
				}

			}

			//chest to shrink
			if (chest.name == "Chest" + chestPick) {
				if (chest.transform.localScale.x > 1) {
					chest.transform.localScale = new Vector3 (chest.transform.localScale.x - zoomSpeed * Time.deltaTime, chest.transform.localScale.y - zoomSpeed * Time.deltaTime, chest.transform.localScale.z);	
				}

			}

		}

		return true;
	}

	//finish drag, start moving
	public void OnEndDrag(PointerEventData eventData){

		if (!isMoving) {
			// The drag direction is the vector from where the press started to where it was
			// released.
			Vector3 dragVectorDirection = (eventData.position - eventData.pressPosition).normalized;

			swipe = GetDragDirection (dragVectorDirection);

			// Vertical swipes change nothing, and the open button stays enabled.
			if (swipe == DraggedDirection.Left || swipe == DraggedDirection.Right) {
				ButtonOpen.GetComponent<Button>().enabled = false;

				//move left
				if (swipe == DraggedDirection.Left) {
					// When chestPick is 3, neither branch matches, so the previous target -500 and
					// next chest 3 are kept. The strip is already there, so Update ends the move
					// on its first frame. Chest 1 does the same with a right swipe.
					if (chestPick == 1) {
						chestMoveTo = 0;
						nextChest = 2;
					
					} else if (chestPick == 2) {
						chestMoveTo = -500;
						nextChest = 3;
					
					}
				}

				//move right
				if (swipe == DraggedDirection.Right){
					
						
					if (chestPick == 3){
						chestMoveTo = 0;
						nextChest = 2;

					}else if (chestPick == 2) {
						chestMoveTo = 500;
						nextChest = 1;

					}
				}

				isMoving = true;

			} 
		}


	}

	/// <summary>
	/// The larger axis wins, and a tie counts as vertical. For example, (-0.8, 0.6) gives Left, and
	/// (0.7, 0.7) gives Up.
	/// </summary>
	DraggedDirection GetDragDirection(Vector3 dragVector)
	{
		float positiveX = Mathf.Abs(dragVector.x);
		float positiveY = Mathf.Abs(dragVector.y);

		DraggedDirection draggedDirection;
		if (positiveX > positiveY) {

			//dragging right or left
			draggedDirection = dragVector.x > 0 ? DraggedDirection.Right : DraggedDirection.Left;

		}else {

			//dragging up or down
			draggedDirection = dragVector.y > 0 ? DraggedDirection.Up : DraggedDirection.Down;
		}

		return draggedDirection;
	}

	#region Drag Function

	/// <summary>
	/// The body is empty, but implementing IDragHandler makes the EventSystem treat this object as
	/// the drag target, and OnEndDrag depends on that.
	/// </summary>
	public void OnDrag(PointerEventData eventData){

	}

	#endregion



}
