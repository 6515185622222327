using UnityEngine;
using UnityEngine.UI;

public class TextChecker : MonoBehaviour
{
	// 判定対象
	[HideInInspector]
	public TextAsset importText;

	// 判定依頼
	[HideInInspector]
	public TextAsset exportText;

	// 判定対象
	[HideInInspector]
	public string inputText;

	// 判定結果
	[HideInInspector]
	public string outputText;

	// 参照テキスト
	[HideInInspector]
	public readonly string defaultText = "!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~１２３４５６７８９０ＡＢＣＤＥＦＧＨＩＪＫＬＭＮＯＰＱＲＳＴＵＶＷＸＹＺａｂｃｄｅｆｇｈｉｊｋｌｍｎｏｐｑｒｓｔｕｖｗｘｙｚあいうえおかきくけこさしすせそたちつてとなにぬねのはひふへほまみむめもやゆよらりるれろわをんがぎぐげござじずぜぞだぢづでどばびぶべぼぱぴぷぺぽぁぃぇっゃゅょアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワヲンヴガギグゲゴザジズゼゾダヂヅデドバビブベボパピプペポァィェォッャュョ！？。、「」・ー～（）”";	

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
