/*
 * Registers the contents of asset bundles embedded in this assembly with the game's content
 * database. LoadAssets reads each named manifest resource as a bundle and sorts its assets into
 * weapons, projectiles, special abilities, props, unit bases, blueprints and factions. Each asset
 * is added by its entity GUID to the matching private dictionary of the content database and to
 * the asset loader's non-streamable map, both reached by reflection. Main.Awake triggers the first
 * load, and after all bundles ChangeAI rewrites movement for blueprints picked by entity name.
 */
using BepInEx;
using UnityEngine;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using DM;
using System.Linq;
using HarmonyLib;
using Landfall.TABS.AI;

namespace IceCarModaaa
{
    public class Main : MonoBehaviour
    {
        public void Awake()
        {
            // Loads with reload false, so every GUID must be new to the dictionaries or the Add
            // calls in LoadAssets throw.
            TME.LoadAssets(false);
            Debug.Log("Loaded 冰车模型aaa Successfully!");
        }
    }
 	public class TME : MonoBehaviour
	{
		/// <summary>
		/// For every database blueprint whose entity name equals the fixed name string, the
		/// movement components are replaced; non-matching blueprints keep theirs.
		/// </summary>
		public static void ChangeAI ()
		{
			LandfallContentDatabase contentDatabase = DM.ContentDatabase.Instance().LandfallContentDatabase;

			foreach (UnitBlueprint unitBlueprint in contentDatabase.GetUnitBlueprints ())
			{
				if (unitBlueprint.Entity.Name == "单位名称")
				{
					// Clearing first leaves the blueprint with exactly one movement component,
					// whatever the bundle set.
					unitBlueprint.MovementComponents.Clear ();
					unitBlueprint.MovementComponents.Add (new Landfall.TABS.AI.Components.Modifiers.KeepRangedDistance ());
				}
			}
		}
		/// <summary>
		/// Manifest resource names looked up in this assembly; each must match an embedded resource
		/// name exactly.
		/// </summary>
		private static readonly string[] assetbundles = new string[]
		{
			"IceCarModaaa.bakaicecaraaa"
		};
		/// <summary>
		/// With reload true, loaded asset bundles are unloaded with their objects, and each
		/// category removes existing GUID entries before re-adding them. With reload false, a GUID
		/// already present makes Dictionary.Add throw, which ends the load.
		/// </summary>
		public static void LoadAssets(bool reload)
		{
			LandfallContentDatabase landfallContentDatabase = DM.ContentDatabase.Instance().LandfallContentDatabase;
			if (TME.assetbundles.Length >= 1)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				if (reload)
				{
					// Passing true also destroys objects already loaded from every currently
					// loaded bundle, not only this assembly's.
					AssetBundle.UnloadAllAssetBundles(true);
				}
				foreach (string text in TME.assetbundles)
				{
					Debug.Log("Loading embedded resource: " + text);
					using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text))
					{
						// A missing resource is logged and skipped, and the loop moves on to the
						// next name.
						if (manifestResourceStream == null)
						{
							Debug.LogError("资源：'" + text + "'未找到！");
						}
						else
						{
							if (reload)
							{
								AssetBundle.UnloadAllAssetBundles(true);
							}
							AssetBundle assetBundle = AssetBundle.LoadFromStream (manifestResourceStream);
							// A bundle that fails to load is logged, and nothing from it is
							// registered.
							if (assetBundle == null)
							{
								Debug.LogError("资源：'" + text + "'加载失败！");
							}
							else
							{
								// Every GameObject in the bundle is sorted by its components, so
								// one prefab can land in several lists, for example one with a
								// WeaponItem on its root and a Unit below it.
								List<GameObject> gameObjects = assetBundle.LoadAllAssets<GameObject>().ToList();
								// Unit bases match a Unit anywhere in the hierarchy, while the
								// other categories need their component on the root object.
								List<GameObject> unitbases = gameObjects.Where(x => x.GetComponentInChildren<Unit>() != null).ToList();
								List<WeaponItem> weapons = gameObjects.Where(x => x.GetComponent<WeaponItem>() != null).Select(x => x.GetComponent<WeaponItem>()).ToList();
								List<ProjectileEntity> projectiles = gameObjects.Where(x => x.GetComponent<ProjectileEntity>() != null).Select(x => x.GetComponent<ProjectileEntity>()).ToList();
								List<SpecialAbility> specials = gameObjects.Where(x => x.GetComponent<SpecialAbility>() != null).Select(x => x.GetComponent<SpecialAbility>()).ToList();
								List<PropItem> props = gameObjects.Where(x => x.GetComponent<PropItem>() != null).Select(x => x.GetComponent<PropItem>()).ToList();
								// Blueprints and factions are loaded as their own asset types
								// rather than picked from the GameObjects.
								List<UnitBlueprint> blueprints = assetBundle.LoadAllAssets<UnitBlueprint>().ToList();
								List<Faction> factions = assetBundle.LoadAllAssets<Faction>().ToList();
								// This one map is shared by every category below, so a GUID
								// repeated across two categories in one load collides on Add.
								Dictionary<DatabaseID, UnityEngine.Object> m_nonStreamableAssets = (Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DM.ContentDatabase.Instance().AssetLoader);
								if (weapons.Count > 0)
								{
									// The database's private dictionary is read by reflection and
									// edited in place; the same pattern repeats for projectiles,
									// abilities, props, unit bases, blueprints and factions.
									Dictionary<DatabaseID, GameObject> m_weapons = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (WeaponItem weapon in weapons)
									{
										// On reload, any earlier entry under this GUID is removed
										// from both maps so the Add calls below can reinsert it.
										if (reload)
										{
											if (m_weapons.ContainsKey(weapon.Entity.GUID))
											{
												m_weapons.Remove(weapon.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(weapon.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(weapon.Entity.GUID);
											}
										}
										m_weapons.Add(weapon.Entity.GUID, weapon.gameObject);
										m_nonStreamableAssets.Add(weapon.Entity.GUID, weapon.gameObject);
									}
									// Writes back the same dictionary instance that was edited
									// above.
									typeof(LandfallContentDatabase).GetField("m_weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_weapons);
								}
								if (projectiles.Count > 0)
								{
									Dictionary<DatabaseID, GameObject> m_projectiles = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_projectiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (ProjectileEntity projectile in projectiles)
									{
										if (reload)
										{
											if (m_projectiles.ContainsKey(projectile.Entity.GUID))
											{
												m_projectiles.Remove(projectile.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(projectile.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(projectile.Entity.GUID);
											}
										}
										m_projectiles.Add(projectile.Entity.GUID, projectile.gameObject);
										m_nonStreamableAssets.Add(projectile.Entity.GUID, projectile.gameObject);
									}
									typeof(LandfallContentDatabase).GetField("m_projectiles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_projectiles);
								}
								if (specials.Count > 0)
								{
									// Special abilities are registered in the combat-move
									// dictionary.
									Dictionary<DatabaseID, GameObject> m_combatMoves = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (SpecialAbility special in specials)
									{
										if (reload)
										{
											if (m_combatMoves.ContainsKey(special.Entity.GUID))
											{
												m_combatMoves.Remove(special.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(special.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(special.Entity.GUID);
											}
										}
										m_combatMoves.Add(special.Entity.GUID, special.gameObject);
										m_nonStreamableAssets.Add(special.Entity.GUID, special.gameObject);
									}
									typeof(LandfallContentDatabase).GetField("m_combatMoves", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_combatMoves);
								}
								if (props.Count > 0)
								{
									Dictionary<DatabaseID, GameObject> m_characterProps = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (PropItem prop in props)
									{
										if (reload)
										{
											if (m_characterProps.ContainsKey(prop.Entity.GUID))
											{
												m_characterProps.Remove(prop.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(prop.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(prop.Entity.GUID);
											}
										}
										m_characterProps.Add(prop.Entity.GUID, prop.gameObject);
										m_nonStreamableAssets.Add(prop.Entity.GUID, prop.gameObject);
									}
									typeof(LandfallContentDatabase).GetField("m_characterProps", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_characterProps);
								}
								if (unitbases.Count > 0)
								{
									Dictionary<DatabaseID, GameObject> m_unitBases = (Dictionary<DatabaseID, GameObject>)typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (GameObject prefab in unitbases)
									{
										Unit component = prefab.GetComponentInChildren<Unit>();
										if (component != null)
										{
											// The key is the child Unit's entity GUID, but the
											// value stored is the whole root prefab.
											DatabaseID key = component.Entity.GUID;
											if (reload)
											{
												if (m_unitBases.ContainsKey(key))
												{
													m_unitBases.Remove(key);
												}
												if (m_nonStreamableAssets.ContainsKey(key))
												{
													m_nonStreamableAssets.Remove(key);
												}
											}
											m_unitBases.Add(key, prefab);
											m_nonStreamableAssets.Add(key, prefab);
										}
									}
									typeof(LandfallContentDatabase).GetField("m_unitBases", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_unitBases);
								}
								if (blueprints.Count > 0)
								{
									Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = (Dictionary<DatabaseID, UnitBlueprint>)typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (UnitBlueprint blueprint in blueprints)
									{
										if (reload)
										{
											if (m_unitBlueprints.ContainsKey(blueprint.Entity.GUID))
											{
												m_unitBlueprints.Remove(blueprint.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(blueprint.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(blueprint.Entity.GUID);
											}
										}
										// Blueprints and factions are stored as the assets
										// themselves, not as GameObjects.
										m_unitBlueprints.Add(blueprint.Entity.GUID, blueprint);
										m_nonStreamableAssets.Add(blueprint.Entity.GUID, blueprint);
									}
									typeof(LandfallContentDatabase).GetField("m_unitBlueprints", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_unitBlueprints);
								}
								if (factions.Count > 0)
								{
									Dictionary<DatabaseID, Faction> m_factions = (Dictionary<DatabaseID, Faction>)typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(landfallContentDatabase);
									foreach (Faction faction in factions)
									{
										if (reload)
										{
											if (m_factions.ContainsKey(faction.Entity.GUID))
											{
												m_factions.Remove(faction.Entity.GUID);
											}
											if (m_nonStreamableAssets.ContainsKey(faction.Entity.GUID))
											{
												m_nonStreamableAssets.Remove(faction.Entity.GUID);
											}
										}
										m_factions.Add(faction.Entity.GUID, faction);
										m_nonStreamableAssets.Add(faction.Entity.GUID, faction);
									}
									typeof(LandfallContentDatabase).GetField("m_factions", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(landfallContentDatabase, m_factions);
								}
							}
						}
					}
				}
				// Runs once after the bundle loop, even when some resource was missing or failed
				// to load, so every bundle's registration comes first.
				ChangeAI();
				return;
			}
			// Reached only when the resource name list is empty, and ChangeAI is then skipped.
			Debug.LogError("未找到资源！");
		}

		
		public void Update()
		{
		}
    }
}
