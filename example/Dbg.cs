// TEMPORARY debugging aid (to be deleted)
using UnityEngine;
public class Dbg : MonoBehaviour
{
    public static bool On = System.Environment.GetEnvironmentVariable("LEVEL_DEBUG") == "1";
    public static void Attach(GameObject go) { if (On) { go.AddComponent<Dbg>(); go.AddComponent<DbgMove>(); } }
    void P(string s) => System.Console.WriteLine($"  [{Time.time:F2}] {name}@({transform.position.x:F2},{transform.position.y:F2}) {s}");
    void OnTriggerEnter2D(Collider2D c) => P("trigger " + c.name + (c.gameObject.activeInHierarchy ? "" : "(off)"));
    void OnCollisionEnter2D(Collision2D c) => P("collide " + c.collider.name);
    void OnDisable() => P("disabled");
    void OnEnable() { if (Time.time > 0.1f) P("enabled"); }
}
public class DbgMove : MonoBehaviour { Vector3 _last; void Update() { if ((transform.position - _last).magnitude > 0.3f) { System.Console.WriteLine($"  [{Time.time:F2}] {name} at ({transform.position.x:F2},{transform.position.y:F2})"); _last = transform.position; } } }
