/*
 * Turns horizontal flings into the LeftEvent and RightEvent callbacks for a GestureDetector,
 * ignoring every other gesture. A fling counts only if it stays within 120 px vertically, travels
 * more than 200 px horizontally and moves faster than 120 px/s horizontally.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;
using Math = System.Math;

namespace ListViewSwipeItem
{
    class GestureListener : Java.Lang.Object, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Distances are in pixels and the velocity is in pixels per second. For example, e1.X =
        /// 400 and e2.X = 150 give 250 &gt; 200, which is a left swipe if |velocityX| &gt; 120.
        /// </summary>
        private static int SWIPE_MAX_OFF_PATH = 120;
        private static int SWIPE_MIN_DISTANCE = 200;
        private static int SWIPE_THRESHOLD_VELOCITY = 120;

        public event Action RightEvent;

        public event Action LeftEvent;

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            try
            {
                // A drift of more than 120 px in Y marks the gesture as mostly vertical, so it is
                // rejected before either direction is tested.
                if (Math.Abs(e1.GetY() - e2.GetY()) > SWIPE_MAX_OFF_PATH)
                    return false;
                // right to left swipe
                if (e1.GetX() - e2.GetX() > SWIPE_MIN_DISTANCE
                    && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    // The null check skips raising the event when nobody has subscribed.
                    if (LeftEvent != null)
                        LeftEvent();
                }
                else if (e2.GetX() - e1.GetX() > SWIPE_MIN_DISTANCE
                         && Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                {
                    if (RightEvent != null)
                        RightEvent();
                }
            }
            catch (System.Exception exception)
            {
                // Logs the message with the line of the top stack frame, which is 0 when no debug
                // symbols are available.
                var t = new System.Diagnostics.StackTrace(exception, true).GetFrame(0).GetFileLineNumber();
                var res = exception.Message + "\n numer lini:" + t;
                Android.Util.Log.Error("GestureListener", res);
            }
            // Returns false even after raising an event, so the fling is never reported as
            // consumed.
            return false;
        }

        public bool OnDown(MotionEvent e)
        {
            // Returning true from OnDown is needed, or GestureDetector drops the rest of the
            // gesture and OnFling is never called.
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            return true;
        }
    }
}
