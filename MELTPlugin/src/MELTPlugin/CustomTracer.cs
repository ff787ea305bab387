/*
 * Draws a two-point line for a tracer effect and then fades it out. The points are set in Awake
 * and again on the first physics tick. After that, each tick lowers the alpha of both end colors
 * until the object destroys itself.
 */
using RoR2;
using UnityEngine;

namespace MELTPlugin
{
    public class CustomTracer : MonoBehaviour
    {
        public LineRenderer target;

        public Vector3 startPoint;
        public Vector3 endPoint;

        public bool resolved = false;

        public void Awake()
        {
            // Falls back to the line renderer on this object when none was assigned.
            if (!target)
            {
                target = base.gameObject.GetComponent<LineRenderer>();
            }

            if (target)
            {
                Vector3[] poses = new Vector3[2];

                poses[0] = startPoint;

                poses[1] = endPoint;

                target.SetPositions(poses);
            }
        }

        public void FixedUpdate()
        {
            // Points are set again on the first physics tick, from the spawning effect's data when
            // there is one, because they are assigned after Awake has run; fading starts only after that.
            if(!resolved)
            {
                EffectComponent effect = base.GetComponent<EffectComponent>();
                if (effect && effect.effectData != null)
                {
                    startPoint = effect.effectData.start;
                    endPoint = effect.effectData.origin;
                }
                if (target)
                {
                    Vector3[] poses = new Vector3[2];

                    poses[0] = startPoint;

                    poses[1] = endPoint;

                    target.SetPositions(poses);

                    resolved = true;
                }
                else
                {
                    // Without a line renderer, the point update is retried on every tick and
                    // fading never starts.
                    Debug.LogWarning("MELTPlugin - LineRender target not found!");
                    target = base.gameObject.GetComponent<LineRenderer>();
                }
            }
            else
            {
                Color colStart = target.startColor;
                Color colEnd = target.endColor;

                //gracious gradual degradation

                colStart.a = colStart.a * 0.75f;
                if (colStart.a <= 0.05)
                {
                    Destroy(this.gameObject);
                }

                colEnd.a = colEnd.a * 0.75f;
                // When either end reaches the threshold, the whole object is removed.
                if (colEnd.a <= 0.05)
                {
                    Destroy(this.gameObject);
                }

                target.startColor = colStart;
                target.endColor = colEnd;

            }
        }


    }
}
