/*
 * Shared event hub for the zone-war sandbox, reached through the static Instance; sectors,
 * enemies, the manager and the enemy list add and remove handlers on its public delegate fields.
 * Each field stays null until a handler is added.
 */
using UnityEngine;

public class ZoneWarSandboxDispatcher
{
    public delegate void OnEvent();
    public delegate void OnEventID(int id);
    public delegate void OnEventEnemy(ZoneWarSandboxEnemy enemy);

    public OnEvent OnCameraZoomInStart;
    public OnEvent OnCameraZoomInEnd;
    public OnEvent OnCameraZoomOutStart;
    public OnEvent OnCameraZoomOutEnd;

    public OnEventID OnSectorSelected;
    public OnEventID OnSectorLongSelected;

    public OnEventEnemy OnEnemySelected;

    public static ZoneWarSandboxDispatcher Instance = new ZoneWarSandboxDispatcher();
}
