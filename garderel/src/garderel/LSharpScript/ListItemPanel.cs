/*
 * Finds the row's "@Text" child label once in OnInitialize, before the base initialization runs,
 * so Text is set before anything writes to it.
 */
using UnityEngine;
using garderel;
using UnityEngine.UI;
namespace garderel.LSharpScript
{
    public class ListItemPanel : ILSharpScript
    {
		public Text Text;
		void __LoadComponet(Transform transform)
		{
			Text = transform.Find("@Text").GetComponent<Text>();
		}
		void __DoInit()
		{
		}
		void __DoUninit()
		{
		}
		void __DoShow()
		{
		}
		void __DoHide()
		{
		}
		public override void OnInitialize(BehaviorWrapper api)
		{
			__LoadComponet(api.transform);
			__DoInit();
			base.OnInitialize(api);
		}
	}
}
