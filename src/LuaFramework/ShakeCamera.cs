/*
 * Shakes a camera by alternating its local position around a stored rest point for a set number of
 * steps, then puts it back. SetCamera must run first to choose the camera and record that rest
 * point. Shake starts a run and Update advances it each frame using real time.
 */
using LuaInterface;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;

namespace LuaFramework
{
    public class ShakeCamera : MonoBehaviour
    {
        public Camera mCamera;
        public bool isshakeCamera = false;

        private Vector3 mSourcePos;

        private float shakeTime = 0;
        /// <summary>
        /// Holds the last real-time timestamp between frames and, briefly inside Update, the
        /// seconds elapsed since it.
        /// </summary>
        private float mDeltaTime;
        private float fps = 30;
        private float frameTime = 0.01F;

        private float shakeDelta = 0.1F;
        private float dir = 1.0f;
        private int nCount = 3;  
        private float mShakeStrong=1f;
        public ShakeCamera()
        {

        }

        public void SetCamera(GameObject camera)
        {
            mCamera = camera.GetComponent<Camera>();
            mSourcePos = mCamera.transform.localPosition;
        }

        public void Shake(int count,float strong)
        {
            // A shake that is already running is not restarted or extended.
            if (isshakeCamera == true)
                return;
            shakeTime = 100f;
            frameTime = 0.01F;
            nCount = count;
            mShakeStrong = strong;
            isshakeCamera = true;
            mDeltaTime = Time.realtimeSinceStartup;
        }
        void Update()
        {
            if (isshakeCamera == true)
            {
                mDeltaTime = Time.realtimeSinceStartup - mDeltaTime;
                if (shakeTime > 0 && nCount > 0)
                {
                    shakeTime -= mDeltaTime;
                    frameTime += mDeltaTime;

                    // Steps at most 30 times a second. Each step flips dir and offsets all three
                    // axes by shakeDelta times the strength, so strength 2 gives ±0.2. dir keeps
                    // its sign between shakes, so the first offset's direction depends on the
                    // previous run.
                    if (frameTime > (1.0 / fps))
                    {
                        nCount -= 1;
                        frameTime = 0;
                        dir *= -1;

                        Vector3 pos;
                        pos.x = mSourcePos.x + shakeDelta * (mShakeStrong * dir);
                        pos.y = mSourcePos.y + shakeDelta * (mShakeStrong * dir);
                        pos.z = mSourcePos.z + shakeDelta * (mShakeStrong * dir);
                        mCamera.transform.localPosition = pos;
                    }
                }
                else
                {
                    // Reached once the steps or the 100-second limit run out; the camera snaps
                    // back to its rest position.
                    mCamera.transform.localPosition = mSourcePos;
                    isshakeCamera = false;
                }
                mDeltaTime = Time.realtimeSinceStartup;
            }
        }
    }
}
