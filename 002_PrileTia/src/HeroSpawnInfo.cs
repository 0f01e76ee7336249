/*
 * Plain data holder pairing an int id with path and bundle strings.
 */
using UnityEngine;
using PrileTia.Endgods.Domain.Enum;

public class HeroSpawnInfo {

    public int id;
    public string path;
    public string bundle;
}
