/*
 * Reports a return to the home screen as a ten-character code. Each byte of pIndex is XORed with
 * its own mask and split into nibbles, in the order d, b, c, a. A two-nibble checksum follows: the
 * sum of the eight nibbles modulo 21, so its high nibble is 0 or 1. Each call writes every nibble
 * with one of four 16-character alphabets, chosen at random.
 */
using UnityEngine;

public class FunTracker {
	public static void Track(int pIndex)
	{
		string encoded = string.Empty;
		int sum = 0; 
		int a = pIndex & 0x000000FF ^ 0x00000080;
		int b = pIndex >> 8 & 0x000000FF ^ 0x00000040;
		int c = pIndex >> 16 & 0x000000FF ^ 0x00000020;
		int d = pIndex >> 24 & 0x000000FF ^ 0x00000008;
		int[] nibbles = new int[]{
			d & 0x0F,
			d >> 4  & 0x0F,
			b & 0x0F,
			b >> 4 & 0x0F,
			c & 0x0F,
			c >> 4 & 0x0F,
			a & 0x0F,
			a >> 4 & 0x0F,
			0,
			0
		};
		for(int i = 0; i < nibbles.Length; i++)
		{
			sum += nibbles[i];
		}
		
		sum %= 21;
		
		nibbles[8] = sum & 0x0F;
		nibbles[9] = sum >> 4 & 0x0F;
		
		
		char[][] map = new char[][]{
			new[]{'A','b','C','d','E','f','G','h','I','j','K','l','M','n','O','p'},
			new[]{'5','4','3','2','1','0','z','Y','x','W','v','U','t','S','r','Q'},
			new[]{'P','o','N','m','L','k','J','i','H','g','F','e','D','c','B','a'},
			new[]{'q','R','s','T','u','V','w','X','y','Z','6','7','8','9','+','_'},
		};
		
		int mapIndex = Random.Range (0,4);
		for(int i = 0; i < nibbles.Length; i++)
		{
			encoded += map[mapIndex][nibbles[i]];
		}
		
		AndroidPlugin.Analytics.trackAndDispatch("BackToHome/"+encoded);
	}
}
