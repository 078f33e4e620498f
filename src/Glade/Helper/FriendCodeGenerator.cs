/*
 * Returns a random six-character code drawn with Unity's Random from a fixed 29-character set.
 * That gives 29^6 = 594,823,321 possible codes, and nothing checks for repeats.
 */
using System.Text;
using UnityEngine;

namespace Glade.Helper
{
    public static class FriendCodeGenerator
    {
        private const string AllowedChars = "123456789ABCDEFGHKLMNPQRTUVXY";
        
        private const int CodeLength = 6;
    
        public static string Generate()
        {
            var code = new StringBuilder(CodeLength);
            var allowedCharCount = AllowedChars.Length;
            // The int overload of Random.Range excludes its maximum, so Range(6, 7) always returns
            // 6 and the loop always runs six times.
            var idStringLength = Random.Range(CodeLength, CodeLength + 1);
            
            for(int i = 0; i < idStringLength; i++) {
                code.Append(AllowedChars[Random.Range(0, allowedCharCount)]);
            }
            
            return code.ToString();
        }
    }
}
