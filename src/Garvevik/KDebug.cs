/*
 * ASSERT takes a condition and info text, and its body does nothing with them.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Garvevik{
	class KDebug {

		public static void ASSERT(bool flg, string info = "") {
		}
	}
}
