/*
 * Clones an object graph by writing it to a memory stream with a DataContractSerializer and
 * reading it straight back. One version is an extension method on object and the other keeps the
 * static type T.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Calculator
{
    static class DeepCopyUtils
    {
        public static object DeepCopy(this object target)
        {
            if (target == null) return null;

            object result;
            // The serializer is built from the runtime type, so a derived instance comes back as
            // itself. The true flag preserves object references, so shared and cyclic references
            // survive the copy.
            var serializer = new DataContractSerializer(target.GetType(), null, int.MaxValue, false, true, null);
            using (var ms = new MemoryStream())
            {
                // シリアライズ
                serializer.WriteObject(ms, target);
                // ストリームの位置を0にする
                ms.Position = 0;
                // デシリアライズ
                result = serializer.ReadObject(ms);
            }
            return result;
        }
    }

    public static class DeepCopyHelper
    {
        /// <summary>
        /// オブジェクトのディープコピーを行う
        /// </summary>
        /// <param name="target">コピー対象のオブジェクト</param>
        /// <returns>コピーされたオブジェクト</returns>
        public static T DeepCopy<T>(T target)
        {
            if (target == null) return target;

            T result;
            var serializer = new DataContractSerializer(target.GetType(), null, int.MaxValue, false, true, null);

            using (var ms = new MemoryStream())
            {
                // シリアライズ シリアライズ可能でなければ、ここで例外スローされる
                serializer.WriteObject(ms, target);
                // After WriteObject the position sits at the end of the stream, so ReadObject
                // would find nothing without this rewind.
                ms.Position = 0;

                // デシリアライズして、objectの状態でくるので
                // キャストして維持
                result = (T)serializer.ReadObject(ms);
            }
            return result;
        }
    }
}
