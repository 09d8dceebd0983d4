/*
 * Keeps a fixed set of hidden, pre-instantiated animated sprites for one-shot effects. Initialize
 * fills the stack over several frames and then sets IsReady. Each SafeActivate pops an instance,
 * places and plays it, and starts a coroutine that returns it once its clip has run in real time.
 * When the stack is empty, a warning is logged and the effect is dropped; no extra instances are
 * created.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Scripts.Common
{
    public class AnimatedSpritePool : BaseParticleSystemPool
    {
        public string Id;
        public GameObject Sprite;
        public int InstanceCount;
        public float Rotation;

        private ArrayStack<tk2dSpriteAnimator> pool;

        public override IEnumerator Initialize()
        {
            this.pool = new ArrayStack<tk2dSpriteAnimator>(this.InstanceCount);
            for (int i = 0; i < this.InstanceCount; ++i)
            {
                // Instatiate prefab
                GameObject poolObject = (GameObject)Instantiate(this.Sprite);

                // Turn the prefab upwards.
                poolObject.transform.localRotation = Quaternion.Euler(0, 0, Rotation);

                poolObject.hideFlags = HideFlags.HideInHierarchy;
                poolObject.SetActive(false);
                poolObject.transform.parent = this.transform;
                this.pool.Push(poolObject.GetComponent<tk2dSpriteAnimator>());
                // Yields after every fifth instance (i = 0, 5, 10, ...) to spread instantiation
                // across frames. With InstanceCount 12, that makes three yields.
                if (i % 5 == 0)
                {
                    yield return null;
                }
            }
            this.IsReady = true;
        }

        public override void CheckPoolSize()
        {
            // A mismatch means some instances are still playing or were never pushed back; it only
            // warns.
            if (this.pool.Count != this.InstanceCount)
            {
                Debug.LogWarning(this.name + ": pool.Count != InstanceCount");
            }
        }

        public override void SafeActivate(GameObject anchor, Vector3 localPosition)
        {
            this.SafeActivate(anchor, localPosition, this.Rotation);
        }

        public override void SafeActivate(GameObject anchor, Vector3 localPosition, float rotationZ)
        {
            if (this.pool.Count <= 0)
            {
                Debug.LogWarning(this.name + ": pool.Count <= 0");
                return;
            }
            tk2dSpriteAnimator instance = this.pool.Pop();

            instance.transform.localRotation = Quaternion.Euler(0, 0, rotationZ);
            // The anchor's world position plus the offset is assigned to localPosition, which is
            // relative to this pool's transform because every instance is parented to it.
            instance.transform.localPosition = localPosition + anchor.transform.position;
            instance.gameObject.SetActive(true);
            instance.Play();

            StartCoroutine(this.DestroyToPool(instance));
        }

        public override void SafeActivate(GameObject anchor, Vector3 localPosition, Color color)
        {
            if (this.pool.Count <= 0)
            {
                Debug.LogWarning(this.name + ": pool.Count <= 0");
                return;
            }
            tk2dSpriteAnimator instance = this.pool.Pop();

            instance.transform.localPosition = localPosition + anchor.transform.position;
            // The tint is reset to white when the instance returns to the pool.
            instance.Sprite.color = color;
            instance.gameObject.SetActive(true);
            instance.Play();

            StartCoroutine(this.DestroyToPool(instance));
        }

        /// <summary>
        /// Unlike the other overloads, this one sets the world position directly, keeps whatever
        /// rotation the instance last had and leaves its tint unchanged.
        /// </summary>
        public void SafeActivate(Vector3 position)
        {
            if (this.pool.Count <= 0)
            {
                Debug.LogWarning(this.name + ": pool.Count <= 0");
                return;
            }
            tk2dSpriteAnimator instance = this.pool.Pop();

            instance.transform.position = position;
            instance.gameObject.SetActive(true);
            instance.Play();

            StartCoroutine(this.DestroyToPool(instance));
        }

        IEnumerator DestroyToPool(tk2dSpriteAnimator animator)
        {
            // The clip's duration in seconds is its frame count divided by its fps; for example,
            // 12 frames at 24 fps gives 0.5 seconds. realtimeSinceStartup ignores time scale, so
            // instances still return while the game is paused.
            float realTime = Time.realtimeSinceStartup + animator.CurrentClip.frames.Length / animator.CurrentClip.fps;

            while (realTime > Time.realtimeSinceStartup)
            {
                yield return null;
            }

            animator.Stop();
            animator.Sprite.color = Color.white;
            animator.gameObject.SetActive(false);
            this.pool.Push(animator);
        }
    }
}
