/*
 * Holds the settings for drawing a shot orbit through a LineRenderer: an angle limited to -85..85
 * in the Inspector, a bound count, a position offset, the left, right, top and bottom view limits,
 * and the StageDataCreate target. Start falls back to the LineRenderer on the same GameObject when
 * none was assigned.
 */
using UnityEngine;
using LitJson;
using System;

/// <summary>
/// Orbit simulator.
/// </summary>
public class OrbitSimulator : MonoBehaviour
{
	// オービットの描画設定
	public LineRenderer lineRenderer;

	// 反映先
	public StageDataCreate stageDataCreate;

	// 角度
	[Range (-85, 85)]
	[HideInInspector]
	public int angle = 0;

	// 警告
	[HideInInspector]
	public bool WarningMsg = false;

	// 座標補正
	[HideInInspector]
	public Vector3 offSet = Vector3.zero;

	// 反射回数
	[HideInInspector]
	public int bound = 2;

	// 座標1(ここから)
	[HideInInspector]
	public float viewLeft = -56f;

	// 座標2(ここまで)
	[HideInInspector]
	public float viewRight = 56f;

	// 座標1(下限)
	[HideInInspector]
	public float viewTop = 300f;

	// 座標2(上限)
	[HideInInspector]
	public float viewBottom = 5f;

	void Start ()
	{
		if (lineRenderer == null) {
			lineRenderer = GetComponent<LineRenderer> ();
		}
	}
}
