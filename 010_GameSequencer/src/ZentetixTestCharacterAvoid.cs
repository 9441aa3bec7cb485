using UnityEngine;

public class ZentetixTestCharacterAvoid : MonoBehaviour
{
    [SerializeField] private ZentetixTestCharacterAvoidItem interactionObject;

    private void OnDrawGizmos()
    {
        ZentetixTestCharacterAvoidItem[] avoidItems = GetComponentsInChildren<ZentetixTestCharacterAvoidItem>();

        Vector3 interactionPos = interactionObject.transform.position;
        float targetRadius = interactionObject.Radius;

        // Sixteen relaxation passes push the point out of each overlapping sphere; later pushes
        // can put it back into earlier ones.
        for (int itr = 0; itr < 16; itr++)
        {

            for (int i = 0; i < avoidItems.Length; i++)
            {
                float radius = avoidItems[i].Radius;
                float dist = Vector3.Distance(interactionPos, avoidItems[i].transform.position);

                float minDistance = targetRadius + radius;

                if (dist < minDistance)
                {
                    // Moves the point along the line away from the item centre until the spheres
                    // just touch. A point exactly at the centre gives dist 0 and a NaN result.
                    interactionPos = interactionPos + (interactionPos - avoidItems[i].transform.position) / dist * (minDistance - dist);
                }

                Gizmos.DrawWireSphere(avoidItems[i].transform.position, radius);
            }
        }
        // Red shows the original position and green the resolved one.
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(interactionObject.transform.position, interactionObject.Radius);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(interactionPos, interactionObject.Radius);

        Gizmos.color = Color.white;
    }
}
