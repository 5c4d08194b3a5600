/*
 * Holds one MapEatingMap, created in Awake, and each frame runs its Update and then its Clean.
 * EatNumber tests the low eight bits of m_Number from bit 7 down. For every set bit it calls Eat
 * at one offset from SCREEN_MIDDLE, and the eight offsets form a 3x3 grid without its centre.
 * CancelNumber clears the number and the ask flag.
 */
using UnityEngine;
using JalbeVio;

public sealed class EatingMapMain : XKBehaviour
{

    MapEatingMap m_Map;
    bool m_AskNumber= false;
    int m_Number = 0;

    // 構造関数
    public EatingMapMain()
    {
    }

    /////////////////////////////////////////////////////////////////////
    // 起動
    //
    /////////////////////////////////////////////////////////////////////
    protected override void Awake()
    {
        base.Awake();         //親Awake呼出

        // Created in Awake so the map exists before the first Update uses it.
        m_Map = new MapEatingMap();
    }
    /////////////////////////////////////////////////////////////////////
    // 毎フレーム
    //
    /////////////////////////////////////////////////////////////////////
    protected override void Update()
    {
        base.Update();

        m_Map.Update();
        m_Map.Clean();
    }
    /////////////////////////////////////////////////////////////////////
    // 数字入力をキャンセルする
    //
    /////////////////////////////////////////////////////////////////////
    void CancelNumber()
    {
        // Both are reset together so a cancelled number leaves nothing behind.
        m_AskNumber = false;
        m_Number = 0;
    }
    /////////////////////////////////////////////////////////////////////
    // 数字分の人を食べる
    //
    /////////////////////////////////////////////////////////////////////
    void EatNumber()
    {
        UnityEngine.Debug.Log(m_Number);
        // Bits 7 to 0 map row by row to the grid cells, and bits above 7 are ignored; e.g.
        // m_Number = 5 sets bits 2 and 0, so Eat runs at (-24.84, -24.57) and (24.84, -24.57) from
        // SCREEN_MIDDLE.
        if((m_Number & (1 << 7)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(-24.842106F, 24.571428F, 0.0F));
        }
        if ((m_Number & (1 << 6)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(0.0F, 24.571428F, 0.0F));
        }
        if ((m_Number & (1 << 5)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(24.842106F, 24.571428F, 0.0F));
        }
        if ((m_Number & (1 << 4)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(-24.842106F, 0.0F, 0.0F));
        }
        if ((m_Number & (1 << 3)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(24.842106F, 0.0F, 0.0F));
        }
        if ((m_Number & (1 << 2)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(-24.842106F, -24.571428F, 0.0F));
        }
        if ((m_Number & (1 << 1)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(0.0F, -24.571428F, 0.0F));
        }
        if ((m_Number & (1 << 0)) != 0)
        {
            m_Map.Eat(Constants.SCREEN_MIDDLE + new Vector3(24.842106F, -24.571428F, 0.0F));
        }
    }
}
