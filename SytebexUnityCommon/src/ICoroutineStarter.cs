/*
 * Lets code start and stop Unity coroutines through any implementer rather than through a specific
 * MonoBehaviour.
 */
using System.Collections;
using UnityEngine;

namespace Sytebex.UnityCommon
{
    public interface ICoroutineStarter
    {
        Coroutine StartChildCoroutine(IEnumerator routine);
        void StopCoroutine(IEnumerator routine);
        void StopCoroutine(string routineName);
        void StopAllCoroutines();
    }
}
