/*
 * Guesses the text encoding of raw bytes in stages, returning null when the bytes look binary or
 * when no candidate wins. Low control bytes, 0x7F and 0xFF mark the data as binary, except that a
 * 0x00 followed by an ASCII byte returns UTF-16. Pure ASCII is returned next, then ISO-2022-JP
 * escape sequences are checked. Last, EUC-JP, Shift-JIS and UTF-8 byte-pattern counts are
 * compared.
 */
using UnityEngine;
using System.Text;

public class GetTextCode : MonoBehaviour {
	public static Encoding GetCode(byte[] bytes)
    {
		Debug.Log("GetCode Start");
		
        // \x06 以下の文字、\x7F、\xFF が出てきたらバイナリ判定
        // \x0A (10LF) ~ \x0D(13CR)、\x1B(27ESC) はUnicode, ISO2022-JP-2 で使用されるので例外
        bool isBinary = false;
        for(int i = 0; i < bytes.Length; i++)
        {
			byte b = bytes[i];
			
			// Example: "AB" in UTF-16LE is 41 00 42 00; the 00 followed by 42 returns
			// Encoding.Unicode at once.
			if (b <= 0x06 || b == 0x7F || b == 0xFF)
            {
				// 'binary'
				isBinary = true;
				
				// Unicode 判定
				if (b == 0x00 && i < bytes.Length-1 && bytes[i+1] <= 0x7F)
				{
					// 日本語(を含むテキスト)ではまずありえないので Unicode
					return System.Text.Encoding.Unicode;
				}
			}
		}
		if (isBinary)
		{
			return null;
		}

 		// ISO-2022-JP 判定
 		bool isAsciiOnly = true;
 		for (int i=0; i<bytes.Length; i++)
        {
			byte b = bytes[i];
			if (b == 0x1B || 0x80 <= b)
            {
				isAsciiOnly = false;
				break;
			}
		}
		if (isAsciiOnly){
			// 'ascii'
			return Encoding.ASCII;
		}
 		// Any ESC-led ISO-2022-JP designation returns code page 50220; the scan stops two bytes
 		// before the end, so an ESC in the last two bytes is not tested.
 		for (int i=0; i<bytes.Length-2; i++){
			byte b1 = bytes[i]; 
			byte b2 = bytes[i+1]; 
			byte b3 = bytes[i+2]; 
			if (b1 == 0x1B){
				if (b2 == 0x24 && b3 == 0x40){
					return Encoding.GetEncoding(50220);
				}
				if (b2 == 0x24 && b3 == 0x42){
					return Encoding.GetEncoding(50220);
				}
				if (b2 == 0x28){
					if (b3 == 0x42 || b3 == 0x4A){
						return Encoding.GetEncoding(50220);
					}
				}
				if (b2 == 0x28 && b3 == 0x49){
					return Encoding.GetEncoding(50220);
				}
				if (i < bytes.Length-3){
					byte b4 = bytes[i+3]; // look4
					if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44){
						return Encoding.GetEncoding(50220);
					} else if (i < bytes.Length-5 &&
							   b2 == 0x26 && b3 == 0x40 && b4 == 0x1B && 
							   bytes[i+4] == 0x24 && bytes[i+5] == 0x42){
						return Encoding.GetEncoding(50220);
					}
				}
			}
		}
						   
		// EUC-JP/Shift-JIS/UTF-8 判定
		int sjis = 0;
		int euc = 0;
		int utf8 = 0;
 		// Each counter adds the length of every byte run its encoding accepts and skips past it;
 		// only a strictly largest count wins, and ties return null. Example: E3 81 82 scores 3 for
 		// UTF-8, 2 for Shift-JIS (E3 81) and 0 for EUC, so UTF-8 is returned.
 		for (int i=0; i<bytes.Length-1; i++){
			byte b1 = bytes[i]; 
			byte b2 = bytes[i+1]; 
			if (((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC)) &&
				((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC))){
				// SJIS_C
				sjis += 2;
				i++;
			}
		}
		for (int i=0; i<bytes.Length-1; i++){
			byte b1 = bytes[i]; 
			byte b2 = bytes[i+1]; 
			if (((((0xA1 <= b1 && b1 <= 0xFE) && (0xA1 <= b2 && b2 <= 0xFE)) ||
				 (b1 == 0x8E && 0xA1 <= b2 && b2 <= 0xDF)))){
				// EUC_C
				// EUC_KANA
				euc += 2;
				i++;
			} else if (i < bytes.Length-2){
				byte b3 = bytes[i+2]; 
				if (b1 == 0x8F && (0xA1 <= b2 && b2 <= 0xFE) &&
					(0xA1 <= b3 && b3 <= 0xFE)){
					// EUC_0212
					euc += 3;
					i += 2;
				}
			}
		}
		for (int i=0; i<bytes.Length-1; i++){
			byte b1 = bytes[i]; 
			byte b2 = bytes[i+1]; 
			if ((b1 & 0xE0) == 0xC0 && (b2 & 0xC0) == 0x80){
				// UTF8
				utf8 += 2;
				i++;
			} else if (i < bytes.Length-2){
				byte b3 = bytes[i+2]; 
				if ((b1 & 0xF0) == 0xE0 && (b2 & 0xC0) == 0x80 &&
					(b3 & 0xC0) == 0x80){
					// UTF8
					utf8 += 3;
					i += 2;
				}
			}
		}
		// EUC, SJIS, UTF8 の順で判定
		if (euc > sjis && euc > utf8){
			// 'euc'
			return Encoding.GetEncoding(51932);
		} else if (sjis > euc && sjis > utf8) {
			// 'sjis'
			return Encoding.GetEncoding(932);
		} else if (utf8 > euc && utf8 > sjis) {
			// 'utf8'
			return Encoding.UTF8;
		}
		
		//  'binary'
		return null;
	}
}
