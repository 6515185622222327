/*
 * Handles hits from an attack object spawned for a user (useObject with its useStatus), reacting
 * to trigger contacts by the layer names of the user and the touched object. Player-owned hits on
 * enemies either deal normal damage through EnemyController.DamageCal and show a hit effect, or
 * deal skill 2 damage with a chance of an abnormal state, then add SP to the player. Enemy-owned
 * hits on players go through PlayerController.DamageCal. After a counted hit, or on touching the
 * InactiveArea layer, the object deactivates itself if the matching flag is set, and with
 * lifeTimeDestroy it also deactivates after lifeTime seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitAtkTrigger : MonoBehaviour {

    private CommonController commonController;
    private UnitController unitController;
    /// <summary>
    /// Set from code, not the inspector; 0 marks a normal attack and 2 the only skill dealing
    /// damage here, while any other value deals no damage but still grants SP and may deactivate
    /// the object.
    /// </summary>
    [NonSerialized]
    public int skillID = 0;
    /// <summary>
    /// Values 10 and 11 mark the two normal attack kinds, choosing HitEffect2 or HitEffect3
    /// respectively.
    /// </summary>
    [NonSerialized]
    public int attackKind = 0;
    /// <summary>
    /// SP given to the player controller per accepted hit on an enemy; zero or less gives nothing.
    /// </summary>
    [NonSerialized]
    public int addSP = 10;

    //effect用使用者
    [NonSerialized]
    public GameObject useObject;

    //effect用使用者のステータス
    [NonSerialized]
    public CharacterStatus useStatus;

    [NonSerialized]
    private bool startFlag = false;

    //effect消滅時間
    public float lifeTime;

    //time
    public bool lifeTimeDestroy = false;

    //当たり判定死んだら消えるフラグ
    public bool collisionDestroy = true;

    //非表示で消えるフラグ
    public bool inactiveDestroy = true;

    /// <summary>
    /// Holds the most recently started DeleteEffect coroutine.
    /// </summary>
    private IEnumerator deleteEffect;


    void Update()
    {
        // Checked every frame, so each frame with the flag set starts a DeleteEffect coroutine
        // waiting lifeTime seconds.
        if (lifeTimeDestroy)
        {
            deleteEffect = DeleteEffect(lifeTime);
            StartCoroutine(deleteEffect);
        }
    }

    void OnTriggerEnter(Collider other)
    {

        // Both controllers are looked up on every contact, so the scene needs an object tagged
        // CommonCont and one named Unit, and useObject and useStatus must be assigned before any
        // trigger fires.
        commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
        unitController = GameObject.Find("Unit").GetComponent<UnitController>();

        // The user's layer picks the branch and the other object's layer picks the reaction; other
        // layers are ignored.
        string useObjLayerName = LayerMask.LayerToName(useObject.layer);
        string otherLayerName = LayerMask.LayerToName(other.gameObject.layer);

        if (useObjLayerName == "Player")
        {


            GameObject effectObject;
            Vector3 effectPos;
            Vector3 effectRota;

            PlayerController playerCont = useObject.transform.GetComponent<PlayerController>();
            if (otherLayerName == "Enemy")
            {
                CharacterStatus EnemyStatus = other.gameObject.transform.GetComponent<CharacterStatus>();
                if (useStatus.died || EnemyStatus.died || EnemyStatus.nowLine == -1)
                {
                    //攻撃者もしくは被攻撃側がすでに死んでいた場合は何もしない
                    return;
                }

                //通常攻撃時は敵が死ぬかターゲットが入れ替わるまで一回のみ攻撃が当たるようにする
                bool nomalAtkFlag = false;
                if (attackKind == 10 || attackKind == 11)
                {
                    if (playerCont.attackTarget == null)
                    {
                        nomalAtkFlag = true;
                    }
                }

                //通常攻撃時に狙われていない状態なら、スキル発動できない
                bool enableFlag = true;
                // Only normal attacks (skillID 0) are blocked, and only when the player has no
                // attackTarget and the enemy's state is 1.
                if (nomalAtkFlag && EnemyStatus.state == 1 && skillID == 0)
                {
                    enableFlag = false;
                }

                if (enableFlag)
                {
                    EnemyController EnemyCont = other.gameObject.transform.GetComponent<EnemyController>();

                    if (skillID == 0)
                    {
                        //通常攻撃時には以下の処理が必要
                        //ダメージ計算
                        EnemyCont.DamageCal(useObject, useStatus);

                        // ここで composite effect を配置・生成
                        effectPos = other.gameObject.transform.position;
                        // The effect keeps the enemy's x, takes a fixed height of 50 and moves 120
                        // toward negative z, so an enemy at (30, 0, 200) gives (30, 50, 80); each
                        // effect is then tilted -70 degrees on x.
                        effectPos.y = 50;
                        effectPos.z = effectPos.z - 120;
                        if (attackKind == 10)
                        {
                            effectObject = commonController.effectController.CommonEffectPlay("HitEffect2", effectPos, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
                            effectRota = new Vector3(-70, 0, 0);
                            effectObject.transform.eulerAngles = effectRota;
                        }
                        else if (attackKind == 11)
                        {
                            effectObject = commonController.effectController.CommonEffectPlay("HitEffect3", effectPos, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
                            effectRota = new Vector3(-70, 0, 0);
                            effectObject.transform.eulerAngles = effectRota;
                        }
                    }
                    else if (skillID == 2)
                    {
                        //スキル攻撃の場合

                        //敵の攻撃タイプによって通常の1.2倍、通常と同じ、攻撃力1/2でダメージを与える
                        int skillDamage = 0;
                        if (EnemyStatus.attackKind == 1)
                        {
                            // With Power 100 and skillAbility_1 5, enemy attackKind 1 gives 125,
                            // attackKind 3 gives 55, any other gives 105.
                            skillDamage = Mathf.RoundToInt(useStatus.Power * 1.2f + useStatus.skillAbility_1);
                        }
                        else if (EnemyStatus.attackKind == 3)
                        {
                            skillDamage = Mathf.RoundToInt(useStatus.Power * 0.5f + useStatus.skillAbility_1);
                        }
                        else
                        {
                            skillDamage = useStatus.Power + useStatus.skillAbility_1;
                        }
                        EnemyCont.Damage(skillDamage);


                        // A successful roll against skillRate adds abnormal state 2 after the
                        // damage.
                        if (unitController.RandomCal(useStatus.skillRate))
                        {
                            EnemyCont.ChangeAbnormal(2);
                        }
                    }

                    if (addSP > 0)
                    {
                        playerCont.changeSP(addSP);
                    }

                    if (collisionDestroy)
                    {
                        // The object is deactivated rather than destroyed, so it stops receiving
                        // trigger contacts.
                        gameObject.SetActive(false);
                    }

                }
            }
            else if (otherLayerName == "InactiveArea" && inactiveDestroy)
            {
                gameObject.SetActive(false);
            }
        }
        else if (useObjLayerName == "Enemy")
        {
            if (otherLayerName == "Player")
            {
                CharacterStatus playerStatus = other.gameObject.transform.GetComponent<CharacterStatus>();
                // Damage applies only while both the player and the attacking enemy are alive;
                // this side has no target, state or SP checks.
                if (!playerStatus.died && !useStatus.died)
                {
                    PlayerController playerCont = other.gameObject.transform.GetComponent<PlayerController>();

                    //ダメージ計算
                    playerCont.DamageCal(useObject, useStatus);

                    if (collisionDestroy)
                    {
                        gameObject.SetActive(false);
                    }
                }

            }
            else if (otherLayerName == "InactiveArea" && inactiveDestroy)
            {
                gameObject.SetActive(false);
            }
        }


    }

    private IEnumerator DeleteEffect(float wait)
    {
        yield return new WaitForSeconds(wait);
        // The collider is switched on before deactivation, so the object has it enabled if
        // activated again.
        gameObject.GetComponent<Collider>().enabled = true;
        gameObject.SetActive(false);
    }
}
