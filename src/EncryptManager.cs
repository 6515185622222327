using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Aes256・Rijndael・CBCモード・ゼロパディングで暗号化を行うクラス
/// </summary>
public class EncryptManager : SingletonMonoBehaviour<EncryptManager>//Unity用でImportしたスクリプトなのでnamespaceを使わない！！
{

    // 暗号化パスフレーズ
    [SerializeField]
    private string password = "YOUR_ENCRYPTION_PASSWORD";
    public static string pass
    {
        get { return instance.password; }
    }


    //初期化
    public void Awake()
    {
        if(this != EncryptManager.Instance)
        {
            Garvevik.Debug.Log("duplicate " + gameObject);
        }
    }


    /// <summary>
    /// 外部公開暗号化メソッド
    /// </summary>
    /// <returns>暗号化した文字列</returns>
    public static string Encrypt(string aStrEncrypt)
    {
        // 暗号化文字列に目印として[END]を付ける（暗号化誤り対策）
        aStrEncrypt += "[END]";

        byte[] byteKeyArr;
        byte[] byteIvArr;
        //AES
        string Userid = PlayerPrefs.GetString("UUID");
        GenerateKeyFromPassword(Userid, 256, out byteKeyArr, 256, out byteIvArr);
        
        return EncryptRJ256(byteKeyArr, byteIvArr, aStrEncrypt);

    }

    /// <summary>
    /// 外部公開復号化メソッド
    /// </summary>
    /// <returns>復号化した文字列</returns>
    public static string Decrypt(string aStrDecrypt)
    {
        byte[] byteKeyArr;
        byte[] byteIvArr;

        string Userid = PlayerPrefs.GetString("UUID");
        GenerateKeyFromPassword(Userid, 256,out byteKeyArr, 256, out byteIvArr);

        string strBuf = DecryptRJ256(byteKeyArr, byteIvArr, aStrDecrypt);

        // [END]以降は不要なので削除
		strBuf = Regex.Replace(strBuf, @"\[END\].*$", string.Empty);

        return strBuf;
    }


    /// <summary>
    /// パスワードから鍵とIVを生成する処理
    /// </summary>
    /// <param name="aPassword">password</param>
    /// <param name="aKeySize">生成したい鍵の長さ</param>
    /// <param name="aKey">生成した鍵</param>
    /// <param name="aBlockSize">生成したいIVの長さ</param>
    /// <param name="aIv">生成したIV</param>
    /// <returns></returns>
    static void GenerateKeyFromPassword(string aPassword, int aKeySize, out byte[] aKey, int aBlockSize, out byte[] aIv)
    {
        byte[] bytesSalt = null;
        if(string.IsNullOrEmpty(instance.password))
        {
            Garvevik.Debug.LogError("please set Password");
        }
        else
        {
            bytesSalt = System.Text.Encoding.UTF8.GetBytes(instance.password);
        }
        Rfc2898DeriveBytes bytesGen = new Rfc2898DeriveBytes(aPassword, bytesSalt);
#if NETFX_CORE
		bytesGen.GetBytes(1);
#else
        bytesGen.IterationCount = 1000;
#endif

        // 鍵とIVを生成
        aKey = bytesGen.GetBytes(aKeySize / 8);
        aIv = bytesGen.GetBytes(aBlockSize / 8);

    }


    /// <summary>
    /// Aes256・Rijndael・CBCモード・ゼロパディングで暗号化を行う処理
    /// </summary>
    /// <param name="ar_byteKeyArr">暗号用キーを格納する配列</param>
    /// <param name="ar_byteIvArr">暗号用IVを格納する配列</param>
    /// <param name="ar_strEncrypt">暗号化前の文字列</param>
    static string EncryptRJ256(byte[] ar_byteKeyArr, byte[] ar_byteIvArr, string ar_strEncrypt)
    {

        string strBuf = ar_strEncrypt;
        //インスタンス生成
        RijndaelManaged RijndaelCipher = new RijndaelManaged();

        #region 暗号化の設定

        //パディング
        //指定しなければPKCS7になる
        RijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.Zeros;

        //暗号利用モード
        //指定しなければCBCになる
        RijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;

        //(ビット単位の)共通秘密鍵の大きさを取得または設定
        //指定したブロック長が有効な対称キー数を すべて含む場合は、指定した対称キーの長さで KeySize が上書きされます。
        //デフォルトは256
        RijndaelCipher.KeySize = 256;
        //（ビットあたりの）ブロックのサイズを取得または設定
        //サポートされるブロック サイズはオペレーティング システムによって異なります。
        //デフォルトは256
        RijndaelCipher.BlockSize = 256;

        #endregion 暗号化の設定

        byte[] encrypted;
        //暗号化オブジェクトを作ります
        ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(ar_byteKeyArr, ar_byteIvArr);
        //メモリストリームのインスタンス作ります
        MemoryStream stream = new MemoryStream();
        //暗号化ストリームのインスタンス作ります
        CryptoStream Encrypt = new CryptoStream(stream, Encryptor,CryptoStreamMode.Write);

        // 暗号化する文字列をbyte配列に変換
        byte[] strBeforeEncrypt =UTF8Encoding.UTF8.GetBytes(strBuf);

        //暗号化する文字列を暗号化オブジェクトで暗号化
        Encrypt.Write(strBeforeEncrypt, 0, strBeforeEncrypt.Length);
        Encrypt.FlushFinalBlock();
        //暗号化したバイナリデータを取得
        encrypted = stream.ToArray();

        // base64で文字列にして返す
        return System.Convert.ToBase64String(encrypted);

    }


    /// <summary>
    /// Aes256・Rijndael・CBCモード・ゼロパディングで復号化を行う処理
    /// </summary>
    /// <param name="ar_byteKeyArr">暗号用キーを格納する配列</param>
    /// <param name="ar_byteIvArr">暗号用IVを格納する配列</param>
    /// <param name="ar_strDecrypt">復号化前の暗号化文字列</param>
    static string DecryptRJ256(byte[] ar_byteKeyArr, byte[] ar_byteIvArr, string ar_strDecrypt)
    {

        string strBuf = ar_strDecrypt;

        //インスタンス生成
        RijndaelManaged RijndaelCipher = new RijndaelManaged();

        #region 暗号化の設定

        //パディング
        //指定しなければPKCS7になる
        RijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.Zeros;

        //暗号利用モード
        //指定しなければCBCになる
        RijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;

        //(ビット単位の)共通秘密鍵の大きさを取得または設定
        //指定したブロック長が有効な対称キー数を すべて含む場合は、指定した対称キーの長さで KeySize が上書きされます。
        //デフォルトは256
        RijndaelCipher.KeySize = 256;

        //（ビットあたりの）ブロックのサイズを取得または設定
        //サポートされるブロック サイズはオペレーティング システムによって異なります。
        //デフォルトは256
        RijndaelCipher.BlockSize = 256;

        #endregion 暗号化の設定


        
        //復号化オブジェクトを作ります
        ICryptoTransform Encryptor = RijndaelCipher.CreateDecryptor(ar_byteKeyArr, ar_byteIvArr);

        // 暗号化されている文字列を byte配列に戻す（本来はBase64変換するだけ）
        byte[] byteBeforeEncrypt = System.Convert.FromBase64String(strBuf);

        //復号化後に元に戻すbyte配列
        byte[] byteAferEncrypt = new byte[byteBeforeEncrypt.Length];


        // 暗号化されている文字列が入っている Byte型配列を MemoryStreamに格納
        MemoryStream encrypted = new MemoryStream(byteBeforeEncrypt);





        CryptoStream Encrypt = new CryptoStream(encrypted, Encryptor, CryptoStreamMode.Read);
        //暗号化されている文字列を復号化
        Encrypt.Read(byteAferEncrypt, 0, byteAferEncrypt.Length);

        return Encoding.UTF8.GetString(byteAferEncrypt);

    }




}
