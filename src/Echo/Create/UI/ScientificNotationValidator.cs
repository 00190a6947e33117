/*
 * Input validator for TextMeshPro fields that lets through digits, e, E, plus, minus, comma and
 * period, so values such as 1.5e-3 can be typed.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Echo.Create.UI
{
    public class ScientificNotationValidator : TMP_InputValidator
    {
        const string VALID_CHARS = "0123456789eE-+,.";
        
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // Only whether the character is in the set is checked, not its position or how often
            // it appears.
            if (VALID_CHARS.Contains(ch))
            {
                text = text.Insert(pos, ch.ToString());
                pos = pos + 1;
                return ch;
            }
            
            return '\0';
        }
    }
}
