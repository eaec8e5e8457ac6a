/*
 * Four swipe directions that a gesture can be classified as: left, right, up and down.
 */
namespace Questland
{
    public enum GestureType { SwipeLeft, SwipeRight, SwipeUp, SwipeDown }
}
