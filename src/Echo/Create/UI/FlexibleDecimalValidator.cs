/*
 * Input validator for TextMeshPro fields that lets through only digits, comma and period and puts
 * each accepted character in at the caret.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    public class FlexibleDecimalValidator : TMP_InputValidator
    {
        const string VALID_CHARS = "0123456789,.";
        
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (VALID_CHARS.Contains(ch))
            {
                text = text.Insert(pos, ch.ToString());
                pos = pos + 1;
                return ch;
            }

            // Returning the null character makes TextMeshPro drop the keystroke, and text and pos
            // stay as they were.
            return '\0';
        }
    }
}
