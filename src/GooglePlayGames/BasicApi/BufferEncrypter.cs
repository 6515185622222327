namespace GooglePlayGames.BasicApi
{
    using System;

    /// <summary>
    /// Buffer encrypter.  Used to perform encryption/decryption.
    /// 
    /// <para>Note that platform specific implementations may not
    /// support encryption/decryption in byte arrays.  Therefore
    /// this API is provided over byte arrays.</para>
    /// </summary>
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);
}
