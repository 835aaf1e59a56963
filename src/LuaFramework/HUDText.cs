/*
 * Shows short-lived floating text for numeric values and buff words. Each call to HUDValueEdit
 * instantiates the shared text prefab as a HudFont under this transform, formats the value
 * according to its type and picks a set of animation curves. FixedUpdate then drives each entry's
 * alpha, scale and height from those curves in real time, and deletes the entry once its longest
 * curve has ended. Each new entry moves the older entries' movement start earlier, which lifts
 * them higher so they stack above the newest one. SetTextPrefab must be called before any entry is
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaFramework
{
    /// <summary>
    /// Great for displaying damage done, the amount of gold acquired, and other on-screen feedback.
    /// </summary>
    [AddComponentMenu("HUD/HUD Text")]
    public class HUDText : View
    {
        private int emLastCamp;
        /// <summary>
        /// All the curve groups below currently hold the same keys. Alpha stays at 1 until 0.2 s
        /// and fades to 0 by 1.5 s. Scale goes from 0 to 5 at 0.1 s and settles at 3 by 0.2 s.
        /// Height stays at 50 until 0.3 s and rises to 200 by 1.5 s. The x curves are never
        /// evaluated, but their key time of 1 still counts toward the lifetime. The curves are
        /// public statics, so changing one affects every HUDText.
        /// </summary>
        public static AnimationCurve m_acAlphaCurve_Default = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_x_Default = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_y_Default = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurve_Default = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        public static AnimationCurve m_acAlphaCurve_Restore = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_x_Restore = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_y_Restore = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurve_Restore = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        public static AnimationCurve m_acAlphaCurve_NormalDamage = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_x_NormalDamage = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_y_NormalDamage = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurve_NormalDamage = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        public static AnimationCurve m_acAlphaCurve_CritDamage = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_x_CritDamage = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_y_CritDamage = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurve_CritDamage = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        /// <summary>
        /// SetCurveByValueType never selects the BuffValue or Others curves. Those types fall to
        /// its default case and take the NormalDamage curves.
        /// </summary>
        public static AnimationCurve m_acAlphaCurve_BuffValue = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_x_BuffValue = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_y_BuffValue = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurve_BuffValue = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        public static AnimationCurve m_acAlphaCurveOthers = new AnimationCurve(new Keyframe(0.2f, 1), new Keyframe(1.5f, 0));
        public static AnimationCurve m_acPathCurve_xOthers = new AnimationCurve(new Keyframe(1, 0), new Keyframe(1, 0));
        public static AnimationCurve m_acPathCurve_yOthers = new AnimationCurve(new Keyframe(0, 50), new Keyframe(0.3f, 50), new Keyframe(1.5f, 200));
        public static AnimationCurve m_acScaleCurveOthers = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 5), new Keyframe(0.2f, 3));

        /// <summary>
        /// The prefab is static, so the one set through SetTextPrefab serves every HUDText
        /// instance.
        /// </summary>
        static GameObject mTextPrefab;
        List<HudFont> mList = new List<HudFont>();
        /// <summary>
        /// The number of seconds by which each older entry's movement start moves back when a new
        /// entry is created. See SeparateHudFont.
        /// </summary>
        float mSeparateTime = 0.1f;
        string[] arrBuffWord;
        /// <summary>
        /// Names the created objects in order. It is never reset, so names stay unique within an
        /// instance.
        /// </summary>
        int counter = 0;
        public HUDText()
        {
            // Indexes 0 to 24 are all filled, with 18 to 21 set out of order. This matches the
            // buffType range that HUDValueEdit accepts.
            arrBuffWord = new string[25];
            arrBuffWord[0] = "暴";
            arrBuffWord[1] = "激";
            arrBuffWord[2] = "防";
            arrBuffWord[3] = "御";
            arrBuffWord[4] = "攻";
            arrBuffWord[5] = "击";
            arrBuffWord[6] = "抗";
            arrBuffWord[7] = "曝";
            arrBuffWord[8] = "免";
            arrBuffWord[9] = "伤";
            arrBuffWord[10] = "命";
            arrBuffWord[11] = "中";
            arrBuffWord[12] = "怒";
            arrBuffWord[13] = "气";
            arrBuffWord[14] = "闪";
            arrBuffWord[15] = "避";
            arrBuffWord[16] = "殇";
            arrBuffWord[17] = "害";
            arrBuffWord[20] = "无";
            arrBuffWord[21] = "眩";
            arrBuffWord[18] = "毒";
            arrBuffWord[19] = "灼";
            arrBuffWord[22] = "疫";
            arrBuffWord[23] = "躲";
            arrBuffWord[24] = "傷";
        }
        public bool isVisible
        {
            get { return mList.Count != 0; }
        }

        /// <summary>
        /// Sorts by movementStart in ascending order, so after Sort the entry furthest along its
        /// height curve comes first.
        /// </summary>
        static private int Comparison(HudFont a, HudFont b)
        {
            if (a.movementStart < b.movementStart) return -1;
            if (a.movementStart > b.movementStart) return 1;
            return 0;
        }

        private HudFont CreateHudFont()
        {
            HudFont en = new HudFont(this.transform, mTextPrefab);

            en.txtObj.name = counter.ToString();
            // Older entries are shifted before the new entry is added, so only the older entries
            // move.
            SeparateHudFont();
            mList.Add(en);
            counter++;
            return en;
        }

        /// <summary>
        /// Subtracting makes realtime - movementStart larger in FixedUpdate, so each older entry
        /// jumps mSeparateTime further along its height curve. With a time of 0.1 and three
        /// entries, the oldest has been pushed 0.2 s ahead.
        /// </summary>
        private void SeparateHudFont()
        {
            for (int i = 0; i < mList.Count; i++)
            {
                HudFont hudfont = mList[i];
                hudfont.movementStart -= mSeparateTime;
            }
        }

        /// <summary>
        /// The entry is removed from the list before it is destroyed, so the list never holds an
        /// entry whose object is gone.
        /// </summary>
        private void Delete(HudFont ent)
        {
            mList.Remove(ent);
            ent.Clear();
        }

        public void SetTextPrefab(GameObject objTextPrefab)
        {
            mTextPrefab = objTextPrefab;
        }

        public void SetSeparateTime(float separateTime)
        {
            mSeparateTime = separateTime;
        }

        // Value: 伤害/治疗
        public void HUDValueEdit(float Value, float stayDuration, int emCamp, int emValueType, int buffType)
        {
            if (!enabled) return;
            // A camp that differs from the previous call's wipes every live entry first.
            // emLastCamp starts at 0.
            if (emLastCamp != emCamp)
            {
                Clear();
            }
            HudFont hudfont = CreateHudFont();
            hudfont.valueType = (emHUDValueType) emValueType;
            // Formatting works on the magnitude, and the sign comes from the type. Crit is the
            // exception: it reads the sign of Value itself.
            float absValue = Math.Abs(Value);
            string strValue = string.Empty;
            switch (hudfont.valueType)
            {
                case emHUDValueType.emHUDValueType_None:
                    break;
                case emHUDValueType.emHUDValueType_Restore:
                    // The value is rounded and then converted: 45.2 gives "45", which becomes
                    // "+EF".
                    strValue = string.Format("+{0}", Change2GreenNum(Mathf.RoundToInt(absValue).ToString()));
                    break;
                case emHUDValueType.emHUDValueType_NormalDamage:
                    // A Value of -123.6 rounds to 124 and shows as "-124".
                    strValue = string.Format("-{0}", Mathf.RoundToInt(absValue));
                    break;
                case emHUDValueType.emHUDValueType_BuffValue:
                    // A buffType outside 0 to 24 leaves strValue empty, but the entry is still
                    // created and animated.
                    if (buffType > -1 && buffType < 25)
                    {
                        if (buffType < 20)
                        {
                            // Indexes 18 and 19 show the word, a minus sign and the percentage.
                            // Other indexes below 20 show plain digits when even and green digit
                            // letters when odd. Indexes 20 to 24 show the word alone. absValue is
                            // not rounded here, so 12.5 prints as 12.5.
                            if (buffType == 18 || buffType == 19)
                            {
                                strValue = string.Format("{0}-{1}%",arrBuffWord[buffType], absValue);
                            }
                            else
                            {
                                if (buffType % 2 == 0)
                                {
                                    strValue = string.Format("{0}{1}%", arrBuffWord[buffType], absValue);
                                }
                                else
                                    strValue = string.Format("{0}{1}%", arrBuffWord[buffType], Change2GreenNum(absValue.ToString()));
                            }
                        }
                        else
                            strValue = arrBuffWord[buffType];
                    }
                    break;
                case emHUDValueType.emHUDValueType_Crit:
                    // A Value of zero falls to the else branch and shows the minus form with 0.
                    if (Value > 0)
                    {
                        strValue = string.Format("爆+{0}", Change2GreenNum(Mathf.RoundToInt(absValue).ToString()));
                    }
                    else
                    {
                        strValue = string.Format("爆-{0}", Mathf.RoundToInt(absValue));
                    }
                    break;
                case emHUDValueType.emHUDValueType_Others:
                    // The value is given one decimal place and then converted to yellow letters:
                    // 1.5 gives "1.5", then "L.P", so the text is "xL.P".
                    strValue = string.Format("x{0}", Change2YellowNum(absValue.ToString("0.0")));
                    break;
                case emHUDValueType.emHUDValueType_Max:
                    break;
            }

            hudfont.txtObj.text = strValue;
            // The raw int is passed, so any type without its own case gets the NormalDamage
            // curves.
            SetCurveByValueType(hudfont, emValueType);
            hudfont.emCamp = emCamp;
            hudfont.stay = stayDuration;
            // The stay is added only to movementStart, so it delays the rise along the height
            // curve. Alpha, scale and removal still count from spawn time, so with a 0.5 s stay
            // and a 1.5 s lifetime, the text is removed after only 1.0 s of path time.
            hudfont.movementStart += stayDuration;
            // The list is sorted again after the shift and the stay change, so its order follows
            // movementStart.
            mList.Sort(Comparison);
            emLastCamp = emCamp;
        }

        private void SetCurveByValueType(HudFont en, int nValueType)
        {
            // -1 selects the Default curves. Restore, NormalDamage and Crit each have their own
            // group, and every other value uses NormalDamage.
            switch (nValueType)
            {
                case -1:
                    en.m_acAlphaCurve_Current = m_acAlphaCurve_Default;
                    en.m_acPathCurve_x_Current = m_acPathCurve_x_Default;
                    en.m_acPathCurve_y_Current = m_acPathCurve_y_Default;
                    en.m_acScaleCurve_Current = m_acScaleCurve_Default;
                    break;
                case (int) emHUDValueType.emHUDValueType_Restore:
                    en.m_acAlphaCurve_Current = m_acAlphaCurve_Restore;
                    en.m_acPathCurve_x_Current = m_acPathCurve_x_Restore;
                    en.m_acPathCurve_y_Current = m_acPathCurve_y_Restore;
                    en.m_acScaleCurve_Current = m_acScaleCurve_Restore;
                    break;
                case (int) emHUDValueType.emHUDValueType_NormalDamage:
                    en.m_acAlphaCurve_Current = m_acAlphaCurve_NormalDamage;
                    en.m_acPathCurve_x_Current = m_acPathCurve_x_NormalDamage;
                    en.m_acPathCurve_y_Current = m_acPathCurve_y_NormalDamage;
                    en.m_acScaleCurve_Current = m_acScaleCurve_NormalDamage;
                    break;
                case (int) emHUDValueType.emHUDValueType_Crit:
                    en.m_acAlphaCurve_Current = m_acAlphaCurve_CritDamage;
                    en.m_acPathCurve_x_Current = m_acPathCurve_x_CritDamage;
                    en.m_acPathCurve_y_Current = m_acPathCurve_y_CritDamage;
                    en.m_acScaleCurve_Current = m_acScaleCurve_CritDamage;
                    break;
                 default:
                     en.m_acAlphaCurve_Current = m_acAlphaCurve_NormalDamage;
                     en.m_acPathCurve_x_Current = m_acPathCurve_x_NormalDamage;
                     en.m_acPathCurve_y_Current = m_acPathCurve_y_NormalDamage;
                     en.m_acScaleCurve_Current = m_acScaleCurve_NormalDamage;
                    break;
            }
            Keyframe[] keys;
            keys = en.m_acAlphaCurve_Current.keys;
            float fAlphaTotalTime = keys[keys.Length - 1].time;
            keys = en.m_acPathCurve_x_Current.keys;
            float fpathX_TotalTime = keys[keys.Length - 1].time;
            keys = en.m_acPathCurve_y_Current.keys;
            float fpathY_TotalTime = keys[keys.Length - 1].time;
            keys = en.m_acScaleCurve_Current.keys;
            float fscaleTotalTime = keys[keys.Length - 1].time;
            // The lifetime is the latest final key across the four curves. With the current keys,
            // max(0.2, 1, 1.5, 1.5) = 1.5 s. Each curve needs at least one key, or the index goes
            // negative.
            en.acTotalTime = Mathf.Max(fscaleTotalTime, Mathf.Max(Mathf.Max(fpathX_TotalTime, fpathY_TotalTime), fAlphaTotalTime));
        }

        //0123456789 -> ABCDEFGHIJ
        private string Change2GreenNum(string num)
        {
            // Characters other than digits, such as '-' or ',', pass through unchanged, so "12.5"
            // becomes "BC.F".
            string str = string.Empty;
            for (int i = 0; i < num.Length; i++)
            {
                switch (num[i])
                {
                    case '0':
                        str = str + "A";
                        break;
                    case '1':
                        str = str + "B";
                        break;
                    case '2':
                        str = str + "C";
                        break;
                    case '3':
                        str = str + "D";
                        break;
                    case '4':
                        str = str + "E";
                        break;
                    case '5':
                        str = str + "F";
                        break;
                    case '6':
                        str = str + "G";
                        break;
                    case '7':
                        str = str + "H";
                        break;
                    case '8':
                        str = str + "I";
                        break;
                    case '9':
                        str = str + "J";
                        break;
                    case '.':
                        str = str + ".";
                        break;
                    default:
                        str = str + num[i];
                        break;
                }
            }
            return str;
        }

        private string Change2YellowNum(string num)
        {
            // Uses the same scheme as Change2GreenNum, but maps the digits 0 to 9 to K to T, so
            // "3.0" becomes "N.K".
            string str = string.Empty;
            for (int i = 0; i < num.Length; i++)
            {
                switch (num[i])
                {
                    case '0':
                        str = str + "K";
                        break;
                    case '1':
                        str = str + "L";
                        break;
                    case '2':
                        str = str + "M";
                        break;
                    case '3':
                        str = str + "N";
                        break;
                    case '4':
                        str = str + "O";
                        break;
                    case '5':
                        str = str + "P";
                        break;
                    case '6':
                        str = str + "Q";
                        break;
                    case '7':
                        str = str + "R";
                        break;
                    case '8':
                        str = str + "S";
                        break;
                    case '9':
                        str = str + "T";
                        break;
                    case '.':
                        str = str + ".";
                        break;
                    default:
                        str = str + num[i];
                        break;
                }
            }
            return str;
        }

        protected void OnDisable()
        {
            // Walks from the end, so each Delete removes the last element and the earlier indexes
            // stay valid.
            int i = mList.Count;
            while (i > 0)
            {
                HudFont en = mList[--i];
                Delete(en);
            }
        }

        private void Clear()
        {
            // Walks backward for the same reason as OnDisable. A null slot is skipped, not
            // deleted.
            for (int i = mList.Count - 1; i >= 0; i--)
            {
                HudFont hudfont = mList[i];
                if (hudfont == null)
                    continue;
                Delete(hudfont);
            }
        }

        protected void FixedUpdate()
        {
            // Uses real time since startup, so Time.timeScale does not affect the animation.
            float realtime = Time.realtimeSinceStartup;
            for (int i = 0; i < mList.Count; i++)
            {
                HudFont hudfont = mList[i];
                float fDiff = realtime - hudfont.time;
                Color color = hudfont.txtObj.color;
                // Alpha and scale run on time since spawn (hudfont.time). Height runs on time
                // since movementStart, which includes the stay and the separation shifts.
                color.a = hudfont.m_acAlphaCurve_Current.Evaluate(fDiff);
                hudfont.txtObj.color = color;
                float fScale = hudfont.m_acScaleCurve_Current.Evaluate(fDiff);
                // The scale curve starts at 0, so this floor keeps the transform's scale above
                // zero.
                if (fScale < 0.001f)
                    fScale = 0.001f;
                hudfont.txtObj.transform.localScale = Vector3.one * fScale;
                Vector3 pos = hudfont.txtObj.transform.localPosition;
                // Only y is driven. x and z keep the zero set in the HudFont constructor.
                pos.y = hudfont.m_acPathCurve_y_Current.Evaluate(realtime - hudfont.movementStart);

                hudfont.txtObj.transform.localPosition = pos;
                if (fDiff>hudfont.acTotalTime )
                {
                    Delete(hudfont);
                    // The next entry has moved into slot i.
                    i--;
                    continue;
                }
                else
                {
                    hudfont.txtObj.enabled = true;
                }

            }
        }
    }

    /// <summary>
    /// A single floating text entry. It holds its instantiated object and Text, its spawn time, its
    /// chosen curves and lifetime, and the movementStart that HUDText shifts to stack entries.
    /// </summary>
    public class HudFont
    {
        public float time;
        public float stay;
        public float val;
        public GameObject objHud;
        public Text txtObj;
        public int emCamp;
        public emHUDValueType valueType;
        public AnimationCurve m_acAlphaCurve_Current;
        public AnimationCurve m_acPathCurve_x_Current;
        public AnimationCurve m_acPathCurve_y_Current;
        public AnimationCurve m_acScaleCurve_Current;
        public float acTotalTime;
        private float _movementStart;

        public float movementStart
        {
            set { _movementStart = value; }
            get { return _movementStart; }
        }

        public HudFont(Transform parent, GameObject textPrefab)
        {
            // Copies the prefab, activates it and parents it under the given transform on the UI
            // layer. It starts tiny, at scale 0.01, until FixedUpdate applies the scale curve.
            objHud = GameObject.Instantiate(textPrefab);
            objHud.SetActive(true);
            objHud.transform.SetParent(parent);
            objHud.layer = LayerMask.NameToLayer("UI");

            txtObj = objHud.GetComponent<Text>();
            objHud.transform.localEulerAngles = Vector3.zero;
            objHud.transform.localPosition = Vector3.zero;
            objHud.transform.localScale = Vector3.one * 0.01f;
            time = Time.realtimeSinceStartup;
            // stay is still 0 at this point, so movementStart equals the spawn time until
            // HUDValueEdit adds the stay.
            _movementStart = time + stay;
        }

        /// <summary>
        /// Destroys the instantiated object and drops the references to the curves.
        /// </summary>
        public void Clear()
        {
            GameObject.Destroy(objHud);
            objHud = null;
            m_acAlphaCurve_Current = null;
            m_acPathCurve_x_Current = null;
            m_acPathCurve_y_Current = null;
            m_acScaleCurve_Current = null;
        }
    }
}
