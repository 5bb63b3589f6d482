/*
 * Lazily created singleton that writes a score into a Text in Chinese numerals and shows the
 * image. A magnitude of 100 or more hides the image instead, and the text then holds only the
 * minus sign for a negative score or is empty.
 */
using System;
using System.Text;
using garderel.cfg;
using UnityEngine;
using UnityEngine.UI;
using Util;

namespace garderel
{
    class PopUpWindowsUIFrame
    {
        private static PopUpWindowsUIFrame instance;

        public static PopUpWindowsUIFrame Inst()
        {
            if (instance == null)
            {
                instance = new PopUpWindowsUIFrame();
            }
            return instance;
        }

        /// <summary>
        /// Indexes 0 to 9 are the digits, index 10 is ten and index 11 is the minus sign.
        /// </summary>
        public string[] ZeroToNine = {"零","一","二","三","四","五","六","七","八","九","十","负"};

        /// <summary>
        /// The builder is reused and cleared on each call, so text from the previous score never
        /// carries over.
        /// </summary>
        private StringBuilder strB = new StringBuilder();
        public void ChangeNumOfUI(Image image, Text text, int score)
        {
            UnityHelper.Show(image, true);
            var theScore = score;
            strB.Clear();
            // A negative score gets the minus sign first, and its magnitude then follows the same
            // rules.
            if (theScore < 0)
            {
                strB.Append(ZeroToNine[11]);
                theScore = Math.Abs(theScore);
            }
            if (theScore < 10)
            {
                strB.Append(ZeroToNine[theScore]);
            }
            else if (theScore == 10)
            {
                strB.Append(ZeroToNine[10]);
            }
            else if (theScore < 20)
            {
                // For 11 to 19, ten comes first and then the units digit; for example, 15 gives
                // ten and five.
                strB.Append(ZeroToNine[10]);
                strB.Append(ZeroToNine[theScore%10]);
            }
            else if (theScore < 100)
            {
                // For 20 to 99, the tens digit is followed by ten, and then the units digit unless
                // it is zero. For example, 40 gives four ten and 47 gives four ten seven.
                if (theScore%10 == 0)
                {
                    strB.Append(ZeroToNine[theScore/10]);
                    strB.Append(ZeroToNine[10]);
                }
                else
                {
                    strB.Append(ZeroToNine[theScore/10]);
                    strB.Append(ZeroToNine[10]);
                    strB.Append(ZeroToNine[theScore%10]);
                }
            }
            else
            {
                // The text below is still assigned, holding whatever sign was appended.
                UnityHelper.Hide(image, true);
            }
            text.text = strB.ToString();
        }
    }
}
