// Stand-in for the DiceMaster asset (physics dice): a thrown die rolls for a moment, then shows the face it was given.
using UnityEngine;
using UnityEngine.Events;

namespace DiceMaster
{
    /// <summary>The die: <see cref="face"/> is the number it lands on; onShowNumber reports it when the roll ends.</summary>
    public class Dice : MonoBehaviour
    {
        public int face = 1;
        public UnityEvent<int> onShowNumber = new UnityEvent<int>();
    }

    /// <summary>Spin given to the die when thrown; there is no physics here, so it only keeps the axis.</summary>
    public class Spinner : MonoBehaviour
    {
        public Vector3 axis;

        public void Trigger() { }
    }

    /// <summary>Throws the die on the same object: after RollSeconds of frames its Dice reports its face.</summary>
    public class Thrower : MonoBehaviour
    {
        const float RollSeconds = 1.5f;
        float rollLeft = -1f;

        public void Trigger() => rollLeft = RollSeconds;

        void Update()
        {
            if (rollLeft < 0f) return;
            rollLeft -= Time.deltaTime;
            if (rollLeft >= 0f) return;
            var dice = GetComponent<Dice>();
            if (dice) dice.onShowNumber.Invoke(dice.face);
        }
    }
}
