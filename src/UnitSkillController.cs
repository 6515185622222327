/*
 * Drives one skill effect object for its caster (unit and unitStatus, which both callbacks read,
 * so they must be set before the first Update). On its first Update it plays the skill's sound by
 * skillID, starts collider pulses for skill 1, and can schedule its own deactivation after
 * lifeTime. OnTriggerEnter applies the hit: a caster on the Player layer hitting the Enemy layer
 * deals damage, ailments, a power debuff or knockback by skill, while an Enemy caster hitting the
 * Player layer goes through the player's DamageCal. The two controllers are looked up in Start and
 * again whenever null, so neither callback depends on Start having run.
 */
using UnityEngine;
using System.Collections;

public class UnitSkillController : MonoBehaviour {
	private UnitController unitController;
	private CommonController commonController;
	public GameObject unit;
	public CharacterStatus unitStatus; 	//スキルの発動キャラ
	private float[] effectRange = new float[4]{35,35,70,70};
	public GameObject rotChild;
	public float lifeTime;
	public bool lifeTimeDestroy;
	[System.NonSerialized]
	public bool skillStart;
	[System.NonSerialized]
	public int effectApearNum;

	IEnumerator colliderOnOffCoroutine;
	
	//コルーチンのスタート
	IEnumerator deleteEffect;
	
	void Start () {
		commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
		unitController = GameObject.Find ("Unit").GetComponent<UnitController>();
	}
	
	// Update is called once per frame
	void Update () {
		if(unitController == null){
			unitController = GameObject.Find ("Unit").GetComponent<UnitController>();
		}
		if(commonController == null){
			commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
		}

		if(!skillStart){
			skillStart = true;
			if(unitStatus.skillID == 1){ 	//雷魔法
				commonController.soundEffectController.CurrentSePlay("se_skill_thunder");
				// Stops any pulse run in progress, then starts six pulses 0.15 s apart, each
				// toggling the collider so overlapping enemies can register trigger entries again.
				ColliderOnOffCoroutineSelect(false,0,0);
				ColliderOnOffCoroutineSelect(true,6,0.15f);
			}
			else if(unitStatus.skillID == 2){	//爆発魔法
				commonController.soundEffectController.CurrentSePlay("se_skill_explosion");
			}
			else if(unitStatus.skillID == 3){ 	//炎魔法
			}
			else if(unitStatus.skillID == 4){	//氷魔法
				commonController.soundEffectController.CurrentSePlay("se_skill_ice");
			}
			else if(unitStatus.skillID == 5){ 	//つるぎ飛ばし
				commonController.soundEffectController.CurrentSePlay("se_skill_rock");
			}
			else if(unitStatus.skillID == 6){ 	//斧打ち上げ
				commonController.soundEffectController.CurrentSePlay("se_skill_axe");
			}
			else if(unitStatus.skillID == 7){ 	//矢
				commonController.soundEffectController.CurrentSePlay("se_skill_arrow");
			}
			else if(unitStatus.skillID == 8){ 	//ウィンド
			}
			else if(unitStatus.skillID == 9){	//加速
				string layerName = LayerMask.LayerToName(unit.layer);
				commonController.soundEffectController.CurrentSePlay("se_skill_step");
			}
			else if(unitStatus.skillID == 10){	//毒魔法
				commonController.soundEffectController.CurrentSePlay("se_skill_dragon");
			}

			// The effect is deactivated, not destroyed, when lifeTime elapses.
			if (lifeTimeDestroy){
				deleteEffect = DeleteEffect(lifeTime);
				StartCoroutine(deleteEffect);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if(unitController == null){
			unitController = GameObject.Find ("Unit").GetComponent<UnitController>();
		}
		if(commonController == null){
			commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
		}
		string layerName = LayerMask.LayerToName(unit.layer);
		string layerName2 = LayerMask.LayerToName(other.gameObject.layer);
		// Only these two layer pairs do anything; any other combination is ignored.
		if(layerName == "Player" && layerName2 == "Enemy"){
			EnemyController enemy = other.gameObject.transform.GetComponent<EnemyController>();
			CharacterStatus enemyStatus = other.gameObject.transform.GetComponent<CharacterStatus>();
			if(unitStatus.skillID == 1){ 	//雷魔法
				// Thunder skips downed enemies (state 1) and enemies with nowLine -1.
				if(!enemyStatus.died && enemyStatus.state != 1 && !unitStatus.died && enemyStatus.nowLine != -1){
					// With int arguments Random.Range excludes the maximum, so the offsets run
					// -10..9 and -5..4.
					float ranSize = Random.Range(-10,10);
					float ranSize2 = Random.Range(-5,5);

					Vector3 genPos = other.transform.position;
					genPos.x += ranSize;
					genPos.y = 30;
					genPos.z -= 40;
					genPos.z += ranSize2;
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("Thunder",genPos,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					int pow = 0;
					// Shooting-type enemies take 1.2x power: with Power 40 and skillAbility_1 2,
					// (48 + 2) / 6 ≈ 8.33 rounds to 8, against (40 + 2) / 6 = 7 otherwise.
					if(enemyStatus.attackKind == 3){ //射撃脅威なら
						pow = Mathf.RoundToInt((unitStatus.Power*1.2f + unitStatus.skillAbility_1)/6);
					}
					else{
						pow = Mathf.RoundToInt((unitStatus.Power + unitStatus.skillAbility_1)/6f);
					}
					enemy.Damage(pow);
				}
			}
			else if(unitStatus.skillID == 2){ 	//爆発魔法
				if(!enemyStatus.died && !unitStatus.died && enemyStatus.nowLine != -1){
					commonController.soundEffectController.CurrentSePlay("se_skill_explosion_hit");
					// Deactivated before spawning the explosion so this object stops colliding;
					// its position is still valid for placing the explosion.
					this.gameObject.SetActive(false);
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("Explosion",this.transform.position,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					if(appearEffect != null){
						// The spawned explosion carries the caster, gives no SP and is tagged as
						// skill 2.
						UnitAtkTrigger atkTrigger = appearEffect.transform.GetComponent<UnitAtkTrigger>();
						atkTrigger.useObject = unit;
						atkTrigger.useStatus = unitStatus;
						atkTrigger.addSP = 0;
						atkTrigger.skillID = 2;
						
					}
				}
			}
			else if(unitStatus.skillID == 4){	//氷魔法
				if(!enemyStatus.died && !unitStatus.died && enemyStatus.nowLine != -1){
					commonController.soundEffectController.CurrentSePlay("se_skill_ice_hit");
					Vector3 genPos = this.transform.position;
					genPos.y = 50;
					genPos.z -= 100;
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("Ice",genPos,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					int pow = 0;
					// Ice scales by enemy attackKind: with Power 40 and skillAbility_1 2, sword
					// (1) gets 50, shooting (3) gets 22, spear (2) gets 42; any other kind leaves
					// pow at 0.
					if(enemyStatus.attackKind == 1){ //剣相手なら
						pow = Mathf.RoundToInt(unitStatus.Power*1.2f + unitStatus.skillAbility_1);
					}
					else if(enemyStatus.attackKind == 3){ //射撃相手なら
						pow = Mathf.RoundToInt(unitStatus.Power*0.5f + unitStatus.skillAbility_1);
					}
					else if(enemyStatus.attackKind == 2){ //槍相手なら
						pow = Mathf.RoundToInt(unitStatus.Power + unitStatus.skillAbility_1);
					}
					enemy.Damage(pow);
					// Ailment code 10 is applied only when UnitController.RandomCal returns true
					// for this skill's skillRate.
					if(unitController.RandomCal(unitStatus.skillRate)){
						enemy.ChangeAbnormal(10);
					}
				}
			}
			else if(unitStatus.skillID == 5){ 	//つるぎ飛ばし
				if(!enemyStatus.died && !unitStatus.died && enemyStatus.nowLine != -1){
					enemy.Damage(unitStatus.Power + unitStatus.skillAbility_1);
					if(unitController.RandomCal(unitStatus.skillRate)){
						enemy.ChangeAbnormal(11);
					}
				}
			}
			else if(unitStatus.skillID == 6){ 	//斧打ち上げ
				if(!enemyStatus.died && !unitStatus.died && enemyStatus.nowLine != -1){
					enemy.Damage(unitStatus.Power + unitStatus.skillAbility_1);
					// Power is assigned from originPower rather than reduced from its current
					// value, so repeated hits never push it below originPower minus
					// skillAbility_2.
					enemyStatus.Power = enemy.originPower - unitStatus.skillAbility_2;
					Vector3 genPos = enemy.transform.position;
					genPos.y = 50;
					genPos.z -= 120;
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("HitEffect",genPos,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					// Knockback happens only when the caster is at a lower z than the enemy.
					if(unit.transform.position.z < other.transform.position.z){
						enemy.BackActionOn(50);
					}
					else{
					}
				}
			}
		}
		else if(layerName == "Enemy" && layerName2 == "Player"){
			PlayerController player = other.gameObject.transform.GetComponent<PlayerController>();
			CharacterStatus playerStatus = other.gameObject.transform.GetComponent<CharacterStatus>();
			if(unitStatus.skillID == 2){ 	//爆発魔法
				if(!playerStatus.died && !unitStatus.died){
					commonController.soundEffectController.CurrentSePlay("se_explosion1");
					this.gameObject.SetActive(false);
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("Explosion",this.transform.position,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					if(appearEffect != null){
						UnitAtkTrigger atkTrigger = appearEffect.transform.GetComponent<UnitAtkTrigger>();
						atkTrigger.useObject = unit;
						atkTrigger.useStatus = unitStatus;
						atkTrigger.addSP = 0;
					}
				}
			}
			else if(unitStatus.skillID == 4){	//氷魔法
				if(!playerStatus.died && !unitStatus.died){
					commonController.soundEffectController.CurrentSePlay("se_skill_ice_hit");
					Vector3 genPos = this.transform.position;
					genPos.y = 50;
					genPos.z -= 100;
					GameObject appearEffect = commonController.effectController.CommonEffectPlay("Ice",genPos,new Vector3(0.0f, 0.0f, 0.0f),new Vector3(0.0f, 0.0f, 0.0f));
					int pow = (int)(unitStatus.Power*1.7f) + unitStatus.skillAbility_1;
					// Enemy-cast hits on players are resolved by the player's DamageCal from the
					// caster and its status.
					player.DamageCal(unit,unitStatus);
					// The ailment chance here uses the fixed value 500 instead of the caster's
					// skillRate.
					if(unitController.RandomCal(500)){
						player.ChangeAbnormal(10);
					}
				}
			}
			else if(unitStatus.skillID == 5){ 	//つるぎ飛ばし
				if(!playerStatus.died && !unitStatus.died){
					player.DamageCal(unit,unitStatus);
				}
			}
			else if(unitStatus.skillID == 6){ 	//斧打ち上げ
				if(!playerStatus.died && !unitStatus.died){
					player.DamageCal(unit,unitStatus);
				}
			}
		}
	}
	
	//コライダー切替コルーチンの制御
	void ColliderOnOffCoroutineSelect(bool start,int loop_num,float delay){
		// Starting replaces any running pulse coroutine; stopping also clears the stored
		// reference.
		if(start == true) {
			if (colliderOnOffCoroutine != null) { StopCoroutine(colliderOnOffCoroutine); }
			colliderOnOffCoroutine = ColliderOnOff(loop_num,delay);
			StartCoroutine(colliderOnOffCoroutine);
		}
		else {
			if (colliderOnOffCoroutine != null) { StopCoroutine(colliderOnOffCoroutine); }
			colliderOnOffCoroutine = null;
		}
	}

	IEnumerator ColliderOnOff (int loop,float delay) {
		Vector3 new_pos = this.transform.position;
		new_pos.y += 0.1f;
		Vector3 origin_pos = this.transform.position;
		// A loop count outside 0..10 is treated as 0, so no pulses run.
		if(loop>=0 && loop<=10){
		}
		else{
			loop = 0;
		}
		while (loop > 0) {
			// Each pulse lifts the object 0.1 and toggles the collider off and on, then restores
			// the position in the same frame before waiting delay seconds.
			this.transform.position = new_pos;
			this.gameObject.collider.enabled = false;
			this.gameObject.collider.enabled = true;
			this.transform.position = origin_pos;
			loop--;
			yield return new WaitForSeconds(delay);
		}
	}
	
	//エフェクトの削除
	IEnumerator DeleteEffect (float wait) {
		// Waits the given seconds, then deactivates the object without destroying it.
		yield return new WaitForSeconds(wait);
		this.gameObject.SetActive(false);
	}
}
