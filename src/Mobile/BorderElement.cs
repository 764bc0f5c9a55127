/*
 * Sets the sibling Image's sprite from BorderType: the shared button border for Button, and no
 * sprite for None or any other value. It applies this in Start and again in OnValidate, and
 * ExecuteInEditMode also runs Start in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    public class BorderElement : MonoBehaviour
    {
        public enum BorderTypes
        {
            None,
            Button
        }
        public BorderTypes BorderType = BorderTypes.None;


        void Start()
        {
            SetBorder();
        }
        void OnValidate()
        {
            SetBorder();
        }

        void SetBorder()
        {
            switch (BorderType)
            {
                default:
                    GetComponent<Image>().sprite = null;
                    break;
                case BorderTypes.Button:
                    GetComponent<Image>().sprite = BorderSprites.ButtonBorderSprite;
                    break;
            }

        }
    }
}
