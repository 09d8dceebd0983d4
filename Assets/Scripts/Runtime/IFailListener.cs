/*
 * Receives a reported failure together with a position.
 */
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public interface IFailListener
    {
        void ReportFailure(Vector3 pos);
    }
}
