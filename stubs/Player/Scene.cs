// Stand-in for the Unity player: the start scene, as the scene file would load it.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Scene
    {
        /// <summary>
        /// The update screen with every child UpdateView looks up, then Main, which starts the game.
        /// </summary>
        public static void Build()
        {
            GameObject view = new GameObject("UpdateView");
            view.AddComponent<Canvas>();
            string[] empty = { "DengLuZuJian", "shenhe", "JinRuYouXi", "gengxinneirong/Image",
                "xy_gonggao/center/chuangkou/guanbi" };
            foreach (string path in empty)
            {
                Node(view, path);
            }
            string[] texts = { "gengxinneirong/miaoshu", "gengxinneirong/daxiao", "benbenhao/Text", "ziyuanhao/Text",
                "TiShiKuangView/center/Text_biaoti", "TiShiKuangView/center/Text_tishineirong",
                "TiShiKuangView/center/Button_queding/Text", "TiShiKuangView/center/Button_ok/Text",
                "TiShiKuangView/center/Button_cancel/Text", "xy_gonggao/center/chuangkou/scroll/grid/Text" };
            foreach (string path in texts)
            {
                Node(view, path).AddComponent<Text>();
            }
            Node(view, "gengxinneirong/FillArea").AddComponent<Slider>();
            Node(view, "xy_gonggao/center/chuangkou/Toggle").AddComponent<Toggle>().isOn = false;
            view.AddComponent<UpdateView>();

            GameObject main = new GameObject("Main");
            Node(main, "GuiCamera").AddComponent<Camera>();
            Node(main, "EventSystem").AddComponent<EventSystem>();
            Node(main, "FingerManager");
            main.AddComponent<LuaFramework.Main>();
        }

        // Finds or makes each object along path under root.
        public static GameObject Node(GameObject root, string path)
        {
            Transform t = root.transform;
            foreach (string name in path.Split('/'))
            {
                Transform child = t.Find(name);
                if (child == null)
                {
                    child = new GameObject(name).transform;
                    child.SetParent(t, false);
                }
                t = child;
            }
            return t.gameObject;
        }
    }
}
