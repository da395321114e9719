/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

namespace Enviro
{
    public class EnviroPhotonIntegration : MonoBehaviour
    {
    }
}
