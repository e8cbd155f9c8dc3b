/*
 * Turns mouse drags or first-touch drags into swipe flags that last one frame. Each Update clears
 * the flags and tracks a press from its start point. Once the drag passes 300 pixels, it sets one
 * direction from the larger axis and stops tracking. Other scripts must read the properties in
 * that same frame.
 */
using UnityEngine;

public class TLMN_SwipeFinger : MonoBehaviour {

        private bool tap,
        swipeLeft,
        swipeRight,
        swipeUp,
        swipeDown;
        private Vector2 startTouch,
        swipeDelta;
        private bool isDraging;

        public Vector2 SwipeDelta
        {
            get
            {
                return swipeDelta;
            }
        }

        public bool SwipeLeft
        {
            get
            {
                return swipeLeft;
            }
        }

        public bool SwipeRight
        {
            get
            {
                return swipeRight;
            }
        }

        public bool SwipeUp
        {
            get
            {
                return swipeUp;
            }
        }

        public bool SwipeDown
        {
            get
            {
                return swipeDown;
            }
        }


    void Update() {
		// All flags are cleared at the start of each frame, so none carries over to the next.
		tap = swipeLeft = swipeRight = swipeUp = swipeDown = false;
		if (Input.GetMouseButtonDown(0))
        {
			tap = true;
			isDraging = true;
			startTouch = Input.mousePosition;
		}
		else if (Input.GetMouseButtonUp(0))
        {
			isDraging = false;
			Reset();
		}

		// Touch is checked after the mouse, so on a frame with both, the touch start point wins.
		if (Input.touches.Length > 0)
        {
			if (Input.touches[0].phase == TouchPhase.Began)
            {
				isDraging = true;
				tap = true;
				startTouch = Input.touches[0].position;
			}
			else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
            {
				isDraging = false;
				Reset();
			}
		}


		swipeDelta = Vector2.zero;
		if (isDraging)
        {
			if (Input.touches.Length > 0)
				swipeDelta = Input.touches[0].position - startTouch;
			else if (Input.GetMouseButton(0))
				swipeDelta = (Vector2)Input.mousePosition - startTouch;
		}

		// For example, a delta of (-320, 100) has a magnitude of about 335, and its larger axis is
		// x and negative, so SwipeLeft is set.
		if (swipeDelta.magnitude > 300)
        {
			float x = swipeDelta.x;
			float y = swipeDelta.y;
			if (Mathf.Abs(x) > Mathf.Abs(y))
            {
				if (x < 0)
					swipeLeft = true;
				else
					swipeRight = true;
			}
			else
            {
				if (y < 0)
					swipeDown = true;
				else
					swipeUp = true;
			}

			// Ending the drag here means a held finger fires only one swipe until it is pressed
			// again.
			Reset();
		}
	}


	private void Reset()
    {
		startTouch = swipeDelta = Vector2.zero;
		isDraging = false;
	}
	}
