/*
 * Pulses this renderer's own material `_Alpha` between 0.5 and 1.5 each frame, following
 * sin(2·time), one cycle per π seconds.
 */
using UnityEngine;

public class NoseVFX : MonoBehaviour {
    Material m_material;
    void Awake()
    {
        m_material = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update () {
        float bloomLevel = 0.5f + 0.5f * (1.0f + Mathf.Sin(2.0f * Time.time));
        m_material.SetFloat("_Alpha", bloomLevel);
    }
}
