/*
 * Caches template GameObjects and sprites by string key in insertion order, and trims the oldest
 * entries once a size limit is passed. ResBuff keeps each template hidden and alive across scene
 * loads and hands out active clones. When it trims, it destroys the template along with any source
 * asset stored under its key. ResSpriteBuff clones and trims sprites the same way but only drops
 * its references. Check must be called after adding for the limit to hold.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    internal class ResList
    {
        private const int MaxSize = 10;
        private List<GameObject> mObjList;

        public ResList(GameObject obj)
        {
            mObjList = new List<GameObject>();
        }
    }

    internal class ResBuff : Base
    {
        private Dictionary<string, GameObject> mResList;
        private Dictionary<string, UnityEngine.Object> mAssetList;
        private Dictionary<string, string> mABNameList;
        /// <summary>
        /// Keys in the order they were added; index 0 is the oldest and is the first one Check
        /// evicts.
        /// </summary>
        private List<string> mResKey;
        /// <summary>
        /// Number of entries Check keeps; AddRes does not enforce it, so the cache can exceed it
        /// until Check runs.
        /// </summary>
        private int mMaxSize;

        public ResBuff(int maxSize)
        {
            mMaxSize    = maxSize;
            mResList    = new Dictionary<string, GameObject>();
            mAssetList = new Dictionary<string, UnityEngine.Object>(); 
            mABNameList = new Dictionary<string, string>();
            mResKey     = new List<string>();
        }

        public void AddRes(string key, GameObject res, UnityEngine.Object assetObj,string abName)
        {
            // A repeated key is ignored, so the first template stored under it stays and the new
            // res is neither hidden nor marked persistent.
            if (mResList.ContainsKey(key))
            {
                return;
            }

            mResList[key] = res;
            mResKey.Add(key);

            if(null != assetObj)
            {
                mAssetList[key] = assetObj;
            }

            if (abName != string.Empty)
            {
                mABNameList[key] = abName;
            }
            // 设置不删除
            UnityEngine.Object.DontDestroyOnLoad(res);
            // 设置不可见
            res.SetActive(false);
        }

        public bool HaveRes(string key)
        {
            if(mResList.ContainsKey(key))
            {
                GameObject obj = mResList[key];
                // Unity's overloaded equality reports a destroyed object as null, so a template
                // destroyed elsewhere is purged here and reported as missing.
                if (null == obj)
                {
                    mResList.Remove(key);
                    mResKey.Remove(key);
                    return false;
                }

                return true;
            }

            return false;
        }

        public GameObject GetRes(string key)
        {
            if(mResList.ContainsKey(key))
            {
                // Returns a clone rather than the template, so the cached copy stays hidden; the
                // clone is activated, also survives scene loads, and belongs to the caller.
                GameObject obj = UnityEngine.Object.Instantiate(mResList[key]);
                obj.SetActive(true);
                UnityEngine.Object.DontDestroyOnLoad(obj);
                
                return obj;
            }

            return null;
        }

        public void Check()
        {
            // Number of oldest entries to evict; for example, 13 keys with a limit of 10 gives 3,
            // so mResKey[0] is removed three times.
            int index = mResKey.Count - mMaxSize;

            if (index <= 0)
            {
                return ;
            }

            for (int i = 0; i < index; ++i)
            {
                string key      = mResKey[0];
                GameObject obj  = mResList[key];
                mResKey.RemoveAt(0);
                mResList.Remove(key);
                UnityEngine.Object.DestroyImmediate(obj);

                if(mAssetList.ContainsKey(key))
                {
                    UnityEngine.Object assetObj = mAssetList[key];
                    mAssetList.Remove(key);
                    // The true argument permits destroying an asset, so the loaded source object
                    // is unloaded along with its template.
                    UnityEngine.Object.DestroyImmediate(assetObj,true);
                }

                if(mABNameList.ContainsKey(key))
                {
                    mABNameList.Remove(key);
                }
            }
        }
    }


    internal class ResSpriteBuff
    {
        private Dictionary<string, Sprite> mResList;
        private List<string> mResKey;
        private int mMaxSize;

        public ResSpriteBuff(int maxSize)
        {
            mMaxSize = maxSize;
            mResList = new Dictionary<string, Sprite>();
            mResKey = new List<string>();
        }

        public void AddRes(string key, Sprite res)
        {
            if (mResList.ContainsKey(key))
            {
                return;
            }

            mResList[key] = res;
            mResKey.Add(key);
            UnityEngine.Object.DontDestroyOnLoad(res);
        }

        public bool HaveRes(string key)
        {
            if (mResList.ContainsKey(key))
            {
                Sprite obj = mResList[key];
                if ( obj == null )
                {
                    mResList.Remove(key);
                    mResKey.Remove(key);
                    return false;
                }

                return true;
            }

            return false;
        }

        public Sprite GetRes(string key)
        {
            if (mResList.ContainsKey(key))
            {
                return UnityEngine.Object.Instantiate(mResList[key]);
            }

            return null;
        }

        /// <summary>
        /// Only forgets the oldest keys; the evicted sprites are not destroyed here.
        /// </summary>
        public void Check()
        {
            int index = mResKey.Count - mMaxSize;

            if (index <= 0)
            {
                return;
            }

            for (int i = 0; i < index; ++i)
            {
                string key = mResKey[0];
                mResKey.RemoveAt(0);
                mResList.Remove(key);
            }
        }
    }
}
