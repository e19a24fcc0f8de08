// A stand-in for the host game's part, not the game: loads a mod folder, makes things, saves and loads a map.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Verse;

namespace StandIn;

public static class Host
{
    public static void LoadMod(string folder)
    {
        var assemblies = Directory.GetFiles(folder + "/Assemblies", "*.dll").Select(Assembly.LoadFrom).ToList();
        foreach (var file in Directory.GetFiles(folder + "/Defs", "*.xml", SearchOption.AllDirectories))
            foreach (var e in XElement.Load(file).Elements())
                Register((Def)Parse(e, FindType(e.Name.LocalName)));
        foreach (var t in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);
    }

    static void Register(Def def) =>
        ((IDictionary)typeof(DefDatabase<>).MakeGenericType(def.GetType()).GetField("defs").GetValue(null))[def.defName] = def;

    static Type FindType(string name) =>
        AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name) ?? a.GetType("Verse." + name)).First(t => t != null);

    static object Parse(XElement e, Type type)
    {
        if (type == typeof(string)) return e.Value;
        if (type == typeof(Type)) return FindType(e.Value);
        if (type.IsEnum) return Enum.Parse(type, e.Value);
        var o = Activator.CreateInstance(e.Attribute("Class") is { } c ? FindType(c.Value) : type);
        foreach (var child in e.Elements())
            if (o is IList list) list.Add(Parse(child, type.GetGenericArguments()[0]));
            else if (type.GetField(child.Name.LocalName) is { } f) f.SetValue(o, Parse(child, f.FieldType));
        return o;
    }

    public static Thing Make(string name, bool weapon = false, Type thingClass = null)
    {
        var def = DefDatabase<ThingDef>.GetNamedSilentFail(name);
        // A name with no def gets a rare-ticking def made and registered on the spot, so Rifle,
        // Knife, Medicine and Corpse need no XML; the game only finds defs that were loaded.
        if (def == null) Register(def = new() { defName = name, thingClass = thingClass ?? typeof(ThingWithComps), tickerType = TickerType.Rare, IsWeapon = weapon });
        return ThingMaker.MakeThing(def);
    }

    // A corpse of a pawn holding a rifle and carrying a knife and medicine.
    public static void SpawnArmedCorpse(Map map, IntVec3 cell, Action<Pawn> setup = null)
    {
        var pawn = new Pawn();
        pawn.equipment.AllEquipmentListForReading.Add((ThingWithComps)Make("Rifle", true));
        pawn.inventory.innerContainer.InnerListForReading.AddRange(new[] { Make("Knife", true), Make("Medicine") });
        setup?.Invoke(pawn);
        var corpse = (Corpse)Make("Corpse", false, typeof(Corpse));
        pawn.corpse = corpse;
        corpse.InnerPawn = pawn;
        GenSpawn.Spawn(corpse, cell, map);
    }

    public static XElement ToXml(Thing t)
    {
        Scribe_Values.node = new(t.def.defName, new XAttribute("x", t.Position.x), new XAttribute("z", t.Position.z));
        t.ExposeData();
        return Scribe_Values.node;
    }

    public static void Save(Map map, string path) => new XElement("map", map.things.Select(ToXml).ToList()).Save(path);

    public static void Load(string path, Map map)
    {
        Scribe_Values.loading = true;
        foreach (var e in XElement.Load(path).Elements())
        {
            var thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail(e.Name.LocalName));
            Scribe_Values.node = e;
            thing.ExposeData();
            GenSpawn.Spawn(thing, new((int)e.Attribute("x"), (int)e.Attribute("z")), map);
        }
        Scribe_Values.loading = false;
    }
}
