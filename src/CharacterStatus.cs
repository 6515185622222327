/*
 * Holds one character's stats, skill and behaviour settings, per-slot status-ailment data, and its
 * HP slider and SP fill sprite. statusInitialize applies level growth to the base values and
 * records attackKind, so it is meant to run once, since a second call would grow the stats again.
 * The bars only change when HPSliderChange or SPSliderChange is called after HP or SP change.
 * SkillAble gates skill use on full SP, no skill already running, and no blocking ailment.
 */
using UnityEngine;

public class CharacterStatus : MonoBehaviour {
	public int objKind; //1ユニット 2敵 3防衛対象 4敵の司令塔

	public int unitID;
	//ボスかどうかは効果に影響するので今はなし
	
	[System.NonSerialized]
	public int SP;
	public float HpBarOffset;
	[System.NonSerialized]
	public UISlider HPSlider;
	[System.NonSerialized]
	public UISprite SPSlider;
	public int[] size = new int[4];
	
	public Vector3 shadowOffset = new Vector3(0,0,0);
	
	//基本ステータス系
	public int Lv = 1;
	public int HP = 20;
	public int MaxHP = 20;
	[System.NonSerialized]
	public int MaxSP = 100;
	public int Power = 10;
	[System.NonSerialized]
	public int Def = 0;
	public int Agi = 5;
	[System.NonSerialized]
	public int Int = 0;
	public float Speed = 1.0f;
	public float ActWait = 1.0f;
	public float ActWait2 = 1.0f;
	public float Delay = 0.0f;
	[System.NonSerialized]
	public int UpDef = 0;
	[System.NonSerialized]
	public int UpInt = 0;
	public int addPower;
	public int addAgi;
	
	//レベルアップ時ステータス変動幅
	public int UpHP = 10;
	public int UpAtk = 6;
	public int UpAgi = 2;
	
	//スキル
	public int skillLV = 1;
	public int skillID = 1;
	public int skillKind = 1;
	public int skillNum = 5;
	public int skillRate = 100;		//発生確率 100が基本
	[System.NonSerialized]
	public int skillAbility_1 = -1;	//スキルの効果
	[System.NonSerialized]
	public int skillAbility_2 = -1;	//スキルの効果
	[System.NonSerialized]
	public int skillTime = 0;		//経過時間
	[System.NonSerialized]
	public int skillValue = 0;		//設定値（スキルの時間）
	public bool skillDoing = false;	//スキル発動済み
	
	//行動パターン
	public int attackKind = 1;		//攻撃手段
	[System.NonSerialized]
	public int attackKindOrigin = 1;//攻撃手段オリジナル
	public int attackPattern = 1;	//攻撃パターン
	public int attackNum = 1;		//攻撃発動に必要な敵の数
	public int moveKind = 1;		//移動手段(先頭列優先か、被ターゲット優先か、二段目以降を攻撃するか)
	public int movePattern = 1;		//移動パターン(スタンダードか・・・・だけ？)
	public int moveNum = 3;			//移動発動に必要な列スペースの数

	//マスを見る
	public int nowLine = -1;		//初期位置
	public int[] nowLineSub = new int[4]{-1,-1,-1,-1};		//移動候補マス
	
	public int state;				//0:通常　1:ダウン状態
	public bool died;				// Returns true if the object is Dead.
	public bool diedFlag;			// 死亡したフラグ

	//状態異常
	[System.NonSerialized]
	public int[] abnormal = new int[5];		//状態異常中フラグ
	[System.NonSerialized]
	public int[] abnormalDamage = new int[5];		//状態異常の固定ダメージ数値
	[System.NonSerialized]
	public float[] abnormalTotalTime = new float[5];	//状態異常の経過時間
	[System.NonSerialized]
	public float[] abnormalPassTime = new float[5];		//状態異常の経過時間	
	[System.NonSerialized]
	public float[] abnormalDelay = new float[5];		//状態異常の間隔
	
	//コントローラに記入
	public void statusInitialize(){
		// Units with an ID above 10 start three levels lower before growth; Lv keeps the reduced
		// value afterwards.
		if(unitID > 10){	//量産型なら
			Lv -= 3;
		}
		// Lv becomes the number of level-ups to apply, e.g. Lv 5 gives 4 steps: HP 20 + 4*10 = 60,
		// Power 10 + 4*6 = 34, Agi 5 + 4*2 = 13. At 0 or below no growth happens.
		Lv--;	//内部的には-1レベル
		if(Lv >= 1){
			HP += Lv * UpHP;
			MaxHP += Lv * UpHP;
			Power += Lv * UpAtk;
			// UpDef and UpInt default to 0, so Def and Int only grow if those fields are changed
			// first.
			Def += Lv * UpDef;
			Agi += Lv * UpAgi;
			Int += Lv * UpInt;
			
			// Both HP and MaxHP are capped only when HP passes 9999; with the default equal
			// starting values and growth they rise together.
			if(HP > 9999){
				HP = 9999;
				MaxHP = 9999;
			}
			if(Power > 999){
				Power = 999;
			}
			if(Def > 999){
				Def = 999;
			}
			if(Agi > 999){
				Agi = 999;
			}
			if(Int > 999){
				Int = 999;
			}
		}
		// Recorded after growth so attackKind can be changed later and restored from this copy.
		attackKindOrigin = attackKind;
	}
	
	public void falseNguiOBJ(){
		NGUITools.SetActive(HPSlider.gameObject, false);
	}
	
	public void activeNguiOBJ(){
		NGUITools.SetActive(HPSlider.gameObject, true);
	}

	//このキャラのHPバーの変化
	public void HPSliderChange(){
		HPSlider.value = (float)HP / MaxHP;
	}
	
	//このキャラのSPバーの変化
	public void SPSliderChange(){
		SPSlider.fillAmount = (float)SP / MaxSP;
	}
	
	//このキャラのSP値がmaxになっており、かつスキル発動中でないならtrue
	//スリープ中はfalse
	public bool SkillAble(){
		bool ableFlag = true;
		//ゴートの状態異常確認
		for(int i = 0;i < abnormal.Length;i++){
			// Ailment code 11 in any slot blocks skills; it is the same code the sword-throw skill
			// passes to ChangeAbnormal.
			if(abnormal[i] == 11){
				ableFlag = false;
			}
		}
		
		if(!ableFlag){
			return false;
		}
		
		if(SP >= MaxSP && !skillDoing){
			return true;
		}
		else{
			return false;
		}
	}
}
