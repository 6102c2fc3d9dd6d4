/*
 * Registers the display text for the Hashirama survivor: its name, description, lore, endings,
 * skin names and the text of each skill set (the base kit, Sage Mode and the Wood Golem). It does
 * this first in English, then once for each Spanish language code. Each key is HASHIRAMA_PREFIX
 * plus a suffix and goes to Language.Add; English calls give no language code and Spanish calls
 * give one. Damage figures are read from HashiramaStaticValues while the strings are built, and P
 * turns them into whole percentages. For the sword combo, Sum first totals each step's hits. Init
 * is the entry point that runs both passes.
 */
using HashiramaMod.Modules;
using System;

namespace HashiramaMod.Survivors.Hashirama
{
    public static class HashiramaTokens
    {
        /// <summary>
        /// Runs the English pass and then the Spanish pass. Neither private method is called from
        /// anywhere else in this class, so without Init none of this survivor's keys are registered
        /// here.
        /// </summary>
        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        /// <summary>
        /// Builds each string once and passes it to the two-argument Language.Add, with no language
        /// code, unlike AddSpanish. Every interpolated figure is evaluated when this method runs.
        /// The text therefore shows HashiramaStaticValues as they are at that moment and does not
        /// follow later changes to them.
        /// </summary>
        private static void AddEnglish()
        {
            // Every key is the survivor's token prefix plus a suffix, as in AddSpanish.
            string prefix = HashiramaSurvivor.HASHIRAMA_PREFIX;
            // The description is a lead sentence followed by five tips. Each tip ends in two
            // Environment.NewLine values, which leaves an empty line between tips and uses the
            // platform's line ending. The colour tag placed after the lead sentence comes before
            // all five tips.
            string desc = "Hashirama is the God of Shinobi: his wood heals him, reaches whatever he aims at and grows into forests that bind whole armies.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine
                + "< ! > Your stakes find the enemy under the crosshair: keep moving and keep aiming." + Environment.NewLine + Environment.NewLine
                + "< ! > Healing past your full health becomes Sap: the more you heal, the longer the Nativity of a World of Trees." + Environment.NewLine + Environment.NewLine
                + "< ! > The Catapult Tree flings you away and bursts behind you: leap out of a crowd and leave it the stakes." + Environment.NewLine + Environment.NewLine
                + "< ! > X: Sage Mode with your two swords. From mastery level 20, the Wood Golem itself." + Environment.NewLine + Environment.NewLine
                + "< ! > Chakra control: hold Jump against a wall to run on it." + Environment.NewLine + Environment.NewLine;

            // Suffixes here and in AddSpanish must match letter for letter, because the same key
            // gets its English text here and its Spanish text there. A suffix spelled differently
            // in one method becomes a separate key with text in only one language.
            Language.Add(prefix + "NAME", "Hashirama");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The God of Shinobi");
            Language.Add(prefix + "LORE", "The First Hokage, founder of the Leaf with Madara Uchiha and the strongest shinobi of his age. His cells mend any wound, his wood tames even the tailed beasts, and in Sage Mode a Buddha of a thousand arms answers his call.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so Hashirama left, a forest standing where the battle was.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so Hashirama fell, the will of fire passed on.");

            Language.Add(prefix + "PASSIVE_NAME", "Senju Vitality");
            // The 0.6 is a literal formatted with ':0.0', so it prints "0.6" using the current
            // culture's decimal separator. Like the 4% and 20s beside it, it changes only when
            // edited here and in the Spanish text.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", $"Every enemy your attacks hit <style=cIsHealing>heals you {0.6f:0.0}%</style> of your health (up to 4% a second). "
                + $"Healing past your full health grows into <style=cIsHealing>Sap</style> (20s each, <style=cIsHealing>no limit</style>). "
                + $"The <style=cIsDamage>Nativity of a World of Trees</style> spends it all.");

            Language.Add(prefix + "PRIMARY_NAME", "Wood Release Taijutsu");
            // Figures taken from HashiramaStaticValues follow its tuning. meleeDamage needs index
            // 0 and stakeDamage needs indices 0 to 3, or building this string throws
            // IndexOutOfRangeException. P turns
            // a coefficient into a whole percentage, so 1.1 becomes "110".
            Language.Add(prefix + "PRIMARY_DESCRIPTION", $"Quick blows on the move (<style=cIsDamage>{P(HashiramaStaticValues.meleeDamage[0])}%</style>), each calling wood out of the ground at the enemy you aim at, up to 22m away, flying ones too: a <style=cIsDamage>stake</style> for <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[0])}%</style>, a <style=cIsDamage>lashing branch</style> for <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[1])}%</style>, a <style=cIsDamage>tree</style> bursting up for <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[2])}%</style>, "
                + $"then a <style=cIsDamage>cluster of stakes</style> for <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[3])}%</style> and spikes round you for <style=cIsDamage>{P(HashiramaStaticValues.ringDamage)}%</style>. Looking down in the air: <style=cIsDamage>dive</style> for <style=cIsDamage>{P(HashiramaStaticValues.diveDamage)}%</style> in 7m.");

            Language.Add(prefix + "SECONDARY_NAME", "Wood Release: Wood Dragon");
            // The damage coefficients go through P: 3 prints "300" and 2 prints "200". The
            // binding time goes through the ':0.0' format, so 1.5 prints as "1.5".
            Language.Add(prefix + "SECONDARY_DESCRIPTION", $"A <style=cIsDamage>wood dragon</style> bursts out of the ground behind you and rushes 40m where you aim (climbing if you aim up): <style=cIsDamage>{P(HashiramaStaticValues.dragonDamage)}%</style> to everything in its way, <style=cIsUtility>binding</style> for {HashiramaStaticValues.dragonRoot:0.0}s. It <style=cIsUtility>carries off up to 3 enemies</style>, flying ones too, and <style=cIsDamage>slams them into the ground</style>: <style=cIsDamage>{P(HashiramaStaticValues.dragonSlamDamage)}%</style> in 6m. Bosses stay put but take both. Cast on the move.");

            Language.Add(prefix + "UTILITY_NAME", "Wood Release: Catapult Tree");
            // launchStakeDamage is printed as the damage of one stake. The count of 10 stakes is
            // written into the text, so no total for all stakes is ever shown.
            Language.Add(prefix + "UTILITY_DESCRIPTION", $"A tree bursts out under you and <style=cIsUtility>flings you</style> 20m where you aim. Then it <style=cIsDamage>bursts</style>: <style=cIsDamage>{P(HashiramaStaticValues.launchBurstDamage)}%</style> in 7m, <style=cIsUtility>binding</style>, and 10 <style=cIsDamage>stakes</style> flung all round for <style=cIsDamage>{P(HashiramaStaticValues.launchStakeDamage)}%</style> each.");

            Language.Add(prefix + "SPECIAL_NAME", "Nativity of a World of Trees");
            // forestAllyHeal also goes through P, so a heal fraction of 0.15 shows as "15".
            // forestDamagePerSavia is printed as the gain from one Sap. The 30m length and 3s
            // binding are literal text.
            Language.Add(prefix + "SPECIAL_DESCRIPTION", $"A <style=cIsDamage>forest</style> bursts out of the ground in a wave where you aim, 30m long: <style=cIsDamage>{P(HashiramaStaticValues.forestDamage)}%</style>, <style=cIsUtility>binding</style> everything for 3s and <style=cIsHealing>healing your allies {P(HashiramaStaticValues.forestAllyHeal)}%</style>. "
                + $"Each <style=cIsHealing>Sap</style> adds <style=cIsDamage>{P(HashiramaStaticValues.forestDamagePerSavia)}%</style> damage and length, all of it spent.");

            Language.Add(prefix + "DEFAULT_SKIN", "Reanimated");
            Language.Add(prefix + "ALIVE_SKIN_NAME", "The First Hokage");
            Language.Add(prefix + "HOKAGE_SKIN_NAME", "Hokage");

            Language.Add(prefix + "SAGE_NAME", "Sage Mode");
            // Despite the '$', this string interpolates nothing. Every figure in it (+30, +60,
            // level 20, a quarter, 6 s) is typed text and has to be kept in step with the Spanish
            // version by hand.
            Language.Add(prefix + "SAGE_DESCRIPTION", $"Your hits fill the gauge; with a quarter of it, enter <style=cIsDamage>Sage Mode</style> with your two swords (+30 armour): the swords' combo, the Gates of the Great God, the Wood Dome, the Flowering Tree World. "
                + $"From mastery level 20, you become the <style=cIsDamage>Wood Golem</style> instead (+60 armour). Leaving early gives back the rest as Sap; run it dry and <style=cIsHealth>your cells are spent: no Senju Vitality for 6 s</style>.");

            Language.Add(prefix + "SAGE_PRIMARY_NAME", "Sage Swords");
            // Each sageDamage entry is an array of hits that Sum totals before P, so one combo
            // step prints as one figure: hits of 1.2 and 1.2 total 2.4 and print "240". Indices 0
            // to 3 must exist, or building the string throws IndexOutOfRangeException. An empty
            // entry totals 0 and prints "0".
            Language.Add(prefix + "SAGE_PRIMARY_DESCRIPTION", $"Your <style=cIsDamage>two swords</style>: <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[0]))}%</style>, <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[1]))}%</style>, <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[2]))}%</style> and <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[3]))}%</style>, cutting twice in the last three. "
                + $"<style=cIsDamage>{P(HashiramaStaticValues.sageAirDamage)}%</style> cuts in the air keep you up.");

            Language.Add(prefix + "SAGE_SECONDARY_NAME", "Sage Art: Gates of the Great God");
            Language.Add(prefix + "SAGE_SECONDARY_DESCRIPTION", $"8 <style=cIsDamage>torii</style> crash down one after another on the enemies near your crosshair, taken in turn (a lone enemy takes them all): <style=cIsDamage>{P(HashiramaStaticValues.toriiDamage)}%</style> each, <style=cIsUtility>brought down to the ground</style> (flying ones too), <style=cIsUtility>pinned</style> and <style=cIsUtility>stunned</style> for 2s.");

            Language.Add(prefix + "SAGE_UTILITY_NAME", "Wood Release: Wood Dome");
            // domeTime and domeBurstRadius use the ':0.0' format, so a value of 2 prints "2.0",
            // while domeDamage goes through P as a percentage.
            Language.Add(prefix + "SAGE_UTILITY_DESCRIPTION", $"A dome of wood closes round you: <style=cIsUtility>nothing gets through</style> for {HashiramaStaticValues.domeTime:0.0}s (in the air you keep falling inside it until you land). "
                + $"Then its spikes burst out: <style=cIsDamage>{P(HashiramaStaticValues.domeDamage)}%</style> in {HashiramaStaticValues.domeBurstRadius:0.0}m, <style=cIsUtility>knocking back</style>.");

            Language.Add(prefix + "SAGE_SPECIAL_NAME", "Wood Release: Flowering Tree World");
            // flowerTick uses ':0.0', so 0.5 prints "0.5". flowerTickDamage is the damage of one
            // tick, and the 13m radius and 5s sleep are literal text.
            Language.Add(prefix + "SAGE_SPECIAL_DESCRIPTION", $"Trees and branches burst out round where you aim: <style=cIsDamage>{P(HashiramaStaticValues.flowerBurstDamage)}%</style> in 13m, <style=cIsUtility>binding</style>. "
                + $"Giant <style=cIsDamage>lotuses</style> bloom among them and their <style=cIsUtility>pollen puts enemies to sleep</style> for 5s, <style=cIsDamage>{P(HashiramaStaticValues.flowerTickDamage)}%</style> every {HashiramaStaticValues.flowerTick:0.0}s.");

            Language.Add(prefix + "GOLEM_PRIMARY_NAME", "Wood Golem");
            // Each blow shows its golemDamage and golemDragonHit entries added together before P:
            // 2 and 1.5 give 3.5, printed "350". Both arrays need indices 0 to 3, or this line
            // throws IndexOutOfRangeException.
            Language.Add(prefix + "GOLEM_PRIMARY_DESCRIPTION", $"The <style=cIsDamage>Wood Golem's</style> four blows, each calling its own <style=cIsDamage>wood dragon</style>: <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[0] + HashiramaStaticValues.golemDragonHit[0])}%</style>, <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[1] + HashiramaStaticValues.golemDragonHit[1])}%</style>, <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[2] + HashiramaStaticValues.golemDragonHit[2])}%</style> and <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[3] + HashiramaStaticValues.golemDragonHit[3])}%</style>.");

            Language.Add(prefix + "GOLEM_SECONDARY_NAME", "Wooden Spears");
            Language.Add(prefix + "GOLEM_SECONDARY_DESCRIPTION", $"Throw 3 <style=cIsDamage>huge spears</style> at the enemies ahead: <style=cIsDamage>{P(HashiramaStaticValues.spearDamage)}%</style> each in 6m. Also in the air.");

            Language.Add(prefix + "GOLEM_UTILITY_NAME", "Golem Charge");
            Language.Add(prefix + "GOLEM_UTILITY_DESCRIPTION", $"<style=cIsUtility>Charge</style> 26m where you aim, <style=cIsUtility>unstoppable</style>, trampling everything in your way for <style=cIsDamage>{P(HashiramaStaticValues.chargeDamage)}%</style>; the ground bursts where you stop for <style=cIsDamage>{P(HashiramaStaticValues.stopDamage)}%</style> in 10m.");

            Language.Add(prefix + "GOLEM_SPECIAL_NAME", "Sage Art: Top Transformation Buddha");
            // buddhaHandDamage is printed as the damage of one hand. The 24 hands and the 14m
            // radius are typed text.
            Language.Add(prefix + "GOLEM_SPECIAL_DESCRIPTION", $"The <style=cIsDamage>Thousand-Armed Buddha</style> rises beside you: 24 hands rain round where you aim for <style=cIsDamage>{P(HashiramaStaticValues.buddhaHandDamage)}%</style> each, then one comes down on it all for <style=cIsDamage>{P(HashiramaStaticValues.buddhaFinalDamage)}%</style> in 14m.");

            // Keyword text holds no figures: the keyword's name is styled cKeywordName and its
            // explanation cSub.
            Language.Add(prefix + "KEYWORD_BIND", $"<style=cKeywordName>Binding</style><style=cSub>Can't move for a while (it can still attack).</style>");
        }

        /// <summary>
        /// Every code in this array gets an identical copy of the Spanish text from AddSpanish.
        /// Adding a code here registers the text for that code too, and an empty array registers no
        /// Spanish text at all.
        /// </summary>
        private static readonly string[] spanishLanguages = new string[]
        {
            "es-419", // latin american spanish
            "es-ES",  // standard spanish
        };

        /// <summary>
        /// Unlike AddEnglish, this passes a language code as the third argument to Language.Add and
        /// repeats the whole registration once for each code in spanishLanguages. The description
        /// is built once before the loop. Each interpolated skill text is rebuilt on every pass, so
        /// the same HashiramaStaticValues indices are read, and must exist, once per code.
        /// </summary>
        private static void AddSpanish()
        {
            string prefix = HashiramaSurvivor.HASHIRAMA_PREFIX;
            string desc = "Hashirama es el Dios de los Shinobi: su madera le cura, alcanza lo que apunta y crece en bosques que atrapan ejércitos enteros.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine
                + "< ! > Tus estacas buscan al enemigo de la mira: no dejes de moverte ni de apuntar." + Environment.NewLine + Environment.NewLine
                + "< ! > La curación por encima de tu vida máxima se convierte en Savia: cuanto más te curas, más largo es el Nacimiento de un Mundo de Árboles." + Environment.NewLine + Environment.NewLine
                + "< ! > El Árbol Catapulta te lanza lejos y estalla a tu espalda: sal de un grupo y déjale las estacas." + Environment.NewLine + Environment.NewLine
                + "< ! > X: Modo Sabio con tus dos espadas. Desde el nivel de maestría 20, el propio Gólem de Madera." + Environment.NewLine + Environment.NewLine
                + "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + Environment.NewLine + Environment.NewLine;

            foreach (string language in spanishLanguages)
            {
            Language.Add(prefix + "NAME", "Hashirama", language);
            Language.Add(prefix + "DESCRIPTION", desc, language);
            Language.Add(prefix + "SUBTITLE", "El Dios de los Shinobi", language);
            Language.Add(prefix + "LORE", "El Primer Hokage, fundador de la Hoja junto a Madara Uchiha y el shinobi más fuerte de su época. Sus células cierran cualquier herida, su madera doma incluso a las bestias con cola, y en Modo Sabio un Buda de mil brazos responde a su llamada.", language);
            Language.Add(prefix + "OUTRO_FLAVOR", "..y así se fue Hashirama, dejando un bosque donde estuvo la batalla.", language);
            Language.Add(prefix + "OUTRO_FAILURE", "..y así cayó Hashirama, legando la voluntad de fuego.", language);

            Language.Add(prefix + "PASSIVE_NAME", "Vitalidad Senju", language);
            // These literal figures (0.6, 4%, 20 s) mirror the English text and have to be edited
            // in both places.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", $"Cada enemigo que alcanzan tus ataques <style=cIsHealing>te cura un {0.6f:0.0}%</style> de tu vida (hasta un 4% por segundo). "
                + $"La curación por encima de tu vida máxima se convierte en <style=cIsHealing>Savia</style> (20 s cada una, <style=cIsHealing>sin límite</style>). "
                + $"El <style=cIsDamage>Nacimiento de un Mundo de Árboles</style> la gasta toda.", language);

            Language.Add(prefix + "PRIMARY_NAME", "Taijutsu Mokuton", language);
            // The index rule for the English primary text applies here as well: meleeDamage[0] and
            // stakeDamage[0] to [3] are read on every pass of the loop.
            Language.Add(prefix + "PRIMARY_DESCRIPTION", $"Golpes rápidos sin pararte (<style=cIsDamage>{P(HashiramaStaticValues.meleeDamage[0])}%</style>); cada uno hace brotar madera contra el enemigo que apuntas, hasta 22 m, también los voladores: una <style=cIsDamage>estaca</style> por <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[0])}%</style>, una <style=cIsDamage>rama que azota</style> por <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[1])}%</style>, un <style=cIsDamage>árbol</style> que lo levanta por <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[2])}%</style>, "
                + $"y un <style=cIsDamage>racimo de estacas</style> por <style=cIsDamage>{P(HashiramaStaticValues.stakeDamage[3])}%</style> con púas a tu alrededor por <style=cIsDamage>{P(HashiramaStaticValues.ringDamage)}%</style>. Mirando abajo en el aire: <style=cIsDamage>picado</style> por <style=cIsDamage>{P(HashiramaStaticValues.diveDamage)}%</style> en 7 m.", language);

            Language.Add(prefix + "SECONDARY_NAME", "Mokuton: Dragón de Madera", language);
            Language.Add(prefix + "SECONDARY_DESCRIPTION", $"Un <style=cIsDamage>dragón de madera</style> sale del suelo detrás de ti y recorre 40 m hacia donde apuntas (sube si apuntas arriba): <style=cIsDamage>{P(HashiramaStaticValues.dragonDamage)}%</style> a todo lo que encuentra, <style=cIsUtility>atándolo</style> {HashiramaStaticValues.dragonRoot:0.0} s. <style=cIsUtility>Se lleva hasta 3 enemigos</style>, también voladores, y los <style=cIsDamage>estampa contra el suelo</style>: <style=cIsDamage>{P(HashiramaStaticValues.dragonSlamDamage)}%</style> en 6 m. Los jefes no se mueven, pero reciben los dos golpes. Se lanza sin pararte.", language);

            Language.Add(prefix + "UTILITY_NAME", "Mokuton: Árbol Catapulta", language);
            Language.Add(prefix + "UTILITY_DESCRIPTION", $"Un árbol brota bajo tus pies y te <style=cIsUtility>lanza</style> 20 m hacia donde apuntas. Después <style=cIsDamage>estalla</style>: <style=cIsDamage>{P(HashiramaStaticValues.launchBurstDamage)}%</style> en 7 m, <style=cIsUtility>atando</style>, y 10 <style=cIsDamage>estacas</style> salen disparadas en todas direcciones por <style=cIsDamage>{P(HashiramaStaticValues.launchStakeDamage)}%</style> cada una.", language);

            Language.Add(prefix + "SPECIAL_NAME", "Nacimiento de un Mundo de Árboles", language);
            Language.Add(prefix + "SPECIAL_DESCRIPTION", $"Un <style=cIsDamage>bosque</style> brota del suelo en ola hacia donde apuntas, 30 m de largo: <style=cIsDamage>{P(HashiramaStaticValues.forestDamage)}%</style>, <style=cIsUtility>atando</style> todo 3 s y <style=cIsHealing>curando a tus aliados un {P(HashiramaStaticValues.forestAllyHeal)}%</style>. "
                + $"Cada <style=cIsHealing>Savia</style> añade un <style=cIsDamage>{P(HashiramaStaticValues.forestDamagePerSavia)}%</style> de daño y largo, y se gasta toda.", language);

            Language.Add(prefix + "DEFAULT_SKIN", "Reanimado", language);
            Language.Add(prefix + "ALIVE_SKIN_NAME", "El Primer Hokage", language);
            Language.Add(prefix + "HOKAGE_SKIN_NAME", "Hokage", language);

            Language.Add(prefix + "SAGE_NAME", "Modo Sabio", language);
            Language.Add(prefix + "SAGE_DESCRIPTION", $"Tus golpes llenan la barra; con un cuarto entras en <style=cIsDamage>Modo Sabio</style> con tus dos espadas (+30 de armadura): el combo de espadas, las Puertas del Gran Dios, la Cúpula de Madera, el Mundo de Árboles en Flor. "
                + $"Desde el nivel de maestría 20 te conviertes en el <style=cIsDamage>Gólem de Madera</style> (+60 de armadura). Si sales antes, lo que queda vuelve como Savia; si se agota, <style=cIsHealth>tus células se agotan: sin Vitalidad Senju 6 s</style>.", language);

            Language.Add(prefix + "SAGE_PRIMARY_NAME", "Espadas del Sabio", language);
            // As in English, Sum totals each step's hits before P turns the total into a
            // percentage.
            Language.Add(prefix + "SAGE_PRIMARY_DESCRIPTION", $"Tus <style=cIsDamage>dos espadas</style>: <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[0]))}%</style>, <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[1]))}%</style>, <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[2]))}%</style> y <style=cIsDamage>{P(Sum(HashiramaStaticValues.sageDamage[3]))}%</style>, con doble corte en los tres últimos. "
                + $"En el aire, cortes de <style=cIsDamage>{P(HashiramaStaticValues.sageAirDamage)}%</style> que te sostienen.", language);

            Language.Add(prefix + "SAGE_SECONDARY_NAME", "Arte Sabio: Puertas del Gran Dios", language);
            Language.Add(prefix + "SAGE_SECONDARY_DESCRIPTION", $"8 <style=cIsDamage>torii</style> caen uno tras otro sobre los enemigos cerca de tu mira, por turnos (si solo hay uno, se los come todos): <style=cIsDamage>{P(HashiramaStaticValues.toriiDamage)}%</style> cada uno, <style=cIsUtility>bajados al suelo</style> (también los voladores), <style=cIsUtility>clavados</style> y <style=cIsUtility>aturdidos</style> 2 s.", language);

            Language.Add(prefix + "SAGE_UTILITY_NAME", "Mokuton: Cúpula de Madera", language);
            Language.Add(prefix + "SAGE_UTILITY_DESCRIPTION", $"Una cúpula de madera se cierra a tu alrededor: <style=cIsUtility>nada la atraviesa</style> durante {HashiramaStaticValues.domeTime:0.0} s (en el aire sigues cayendo dentro de ella hasta tocar suelo). "
                + $"Después sus púas salen disparadas: <style=cIsDamage>{P(HashiramaStaticValues.domeDamage)}%</style> en {HashiramaStaticValues.domeBurstRadius:0.0} m, <style=cIsUtility>empujando</style>.", language);

            Language.Add(prefix + "SAGE_SPECIAL_NAME", "Mokuton: Mundo de Árboles en Flor", language);
            Language.Add(prefix + "SAGE_SPECIAL_DESCRIPTION", $"Árboles y ramas brotan alrededor de donde apuntas: <style=cIsDamage>{P(HashiramaStaticValues.flowerBurstDamage)}%</style> en 13 m, <style=cIsUtility>atando</style>. "
                + $"Entre ellos florecen <style=cIsDamage>lotos</style> gigantes cuyo <style=cIsUtility>polen duerme a los enemigos</style> 5 s, <style=cIsDamage>{P(HashiramaStaticValues.flowerTickDamage)}%</style> cada {HashiramaStaticValues.flowerTick:0.0} s.", language);

            Language.Add(prefix + "GOLEM_PRIMARY_NAME", "Gólem de Madera", language);
            // Each figure is a golemDamage entry plus the golemDragonHit entry at the same index,
            // added before P, just as in the English text.
            Language.Add(prefix + "GOLEM_PRIMARY_DESCRIPTION", $"Los cuatro golpes del <style=cIsDamage>Gólem de Madera</style>, cada uno con su propio <style=cIsDamage>dragón de madera</style>: <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[0] + HashiramaStaticValues.golemDragonHit[0])}%</style>, <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[1] + HashiramaStaticValues.golemDragonHit[1])}%</style>, <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[2] + HashiramaStaticValues.golemDragonHit[2])}%</style> y <style=cIsDamage>{P(HashiramaStaticValues.golemDamage[3] + HashiramaStaticValues.golemDragonHit[3])}%</style>.", language);

            Language.Add(prefix + "GOLEM_SECONDARY_NAME", "Lanzas de Madera", language);
            Language.Add(prefix + "GOLEM_SECONDARY_DESCRIPTION", $"Lanza 3 <style=cIsDamage>lanzas enormes</style> a los enemigos de delante: <style=cIsDamage>{P(HashiramaStaticValues.spearDamage)}%</style> cada una en 6 m. También en el aire.", language);

            Language.Add(prefix + "GOLEM_UTILITY_NAME", "Embestida del Gólem", language);
            Language.Add(prefix + "GOLEM_UTILITY_DESCRIPTION", $"<style=cIsUtility>Carga</style> 26 m hacia donde apuntas, <style=cIsUtility>imparable</style>, arrollando todo a tu paso por <style=cIsDamage>{P(HashiramaStaticValues.chargeDamage)}%</style>; el suelo estalla donde frenas por <style=cIsDamage>{P(HashiramaStaticValues.stopDamage)}%</style> en 10 m.", language);

            Language.Add(prefix + "GOLEM_SPECIAL_NAME", "Arte Sabio: Buda de la Transformación Suprema", language);
            Language.Add(prefix + "GOLEM_SPECIAL_DESCRIPTION", $"El <style=cIsDamage>Buda de los Mil Brazos</style> se alza a tu lado: 24 manos llueven alrededor de donde apuntas por <style=cIsDamage>{P(HashiramaStaticValues.buddhaHandDamage)}%</style> cada una, y una última cae sobre todo por <style=cIsDamage>{P(HashiramaStaticValues.buddhaFinalDamage)}%</style> en 14 m.", language);

            Language.Add(prefix + "KEYWORD_BIND", $"<style=cKeywordName>Atar</style><style=cSub>No puede moverse durante un tiempo (aún puede atacar).</style>", language);
            }
        }

        // a fraction of the health bar as a whole percentage: 0.07 -> "7"
        private static string P(float coefficient) => (100f * coefficient).ToString("0");

        /// <summary>
        /// Adds every value in order and returns the total. An empty array gives 0, and a null
        /// array throws NullReferenceException when foreach reads it. Float addition can leave a
        /// tiny rounding error, which P's rounding to a whole number hides.
        /// </summary>
        private static float Sum(float[] values)
        {
            float total = 0f;
            foreach (float v in values) total += v;
            return total;
        }
    }
}
