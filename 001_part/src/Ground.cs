/*
 * Holds per-surface movement settings for ground pieces. GetPreferredYDirection picks a team's
 * preferred heading in degrees and turns it by 180 for objects that carry any of the listed
 * component types.
 */
using UnityEngine;

public class Ground : MonoBehaviour {

    public bool usePreferredYDirection;
    public int[] perTeamPreferredYDirection = new int[3];

    public bool isHoleInTheGround;

    public string[] typesToForceReverse = new string[] {};

    public bool stopWhenStandingHere;

    public int GetPreferredYDirection(GameObject forGameObject, int forTeam) {
        int yDir = 90;

        // Teams outside the array keep the default of 90.
        if (forTeam < perTeamPreferredYDirection.Length) {
            yDir = perTeamPreferredYDirection[forTeam];
        }
        bool forceReverse = false;
        // Type names are matched with GetComponent(string), and the first component found is
        // enough to reverse the heading.
        foreach(string type in typesToForceReverse) {
            if (forGameObject.GetComponent(type) != null) {
                forceReverse = true;
                break;
            }
        }
        if (forceReverse) {
            // Reverses the heading and wraps it into the range 0 to 359, so 90 becomes 270 and 270
            // becomes 90.
            yDir = (yDir + 180) % 360;
        }
        return yDir;
    }
}
