/*
 * Names four character-set options with fixed numeric values, from any character down to digits
 * only.
 */
namespace LannoTro.Controls;

public enum AllowedCharacters { Any = 0, LettersDigits = 1, Digits = 2, LettersDigitsDash = 3 }
