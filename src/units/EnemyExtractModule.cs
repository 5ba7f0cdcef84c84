/*
 * Enemy extract module that adds nothing to ExtractModule.
 */
using settings;

using UnityEngine;

namespace units
{
    public class EnemyExtractModule : ExtractModule
    {
    }
}
