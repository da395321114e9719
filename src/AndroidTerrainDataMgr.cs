/*
 * Stores inspector settings for the percentage of trees and of grass to display (each 0–100,
 * default 10), plus private slots for a terrain, its data, tree instances and detail prototypes.
 */
using UnityEngine;

public class AndroidTerrainDataMgr : MonoBehaviour
{
    private Terrain _terrain;
    private TerrainData _terrainData;
    private TreeInstance[] _originalTrees;
    private DetailPrototype[] _originalDetails;
    
    [Header("植被显示设置")]
    [Range(0, 100), SerializeField] private float treeDisplayPercentage = 10f; // 树木显示比例
    [Range(0, 100), SerializeField] private float grassDisplayPercentage = 10f; // 草地显示比例
}
