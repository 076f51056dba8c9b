/*
 * Holds the translated wording for seven weapon kinds in thirteen languages. Each nested Words
 * record bundles one language's forms of one weapon name, and each static array lists thirteen
 * such records for one weapon. Every array uses the same language order (English, Spanish, French,
 * German, Czech, Polish, Ukrainian, Russian, Turkish, Chinese, Korean, Japanese,
 * Portuguese_Brazilian), so a given position means the same language in each array. The records
 * are built once by the static initializers, and their fields are readonly, so a record's text
 * cannot change after construction.
 */
namespace DistantOrigins;

internal static class PoVLocalization
{
	/// <summary>
	/// One language's set of forms for one weapon name. The constructor copies its six arguments
	/// into the fields in declaration order, so the argument order at each call decides which
	/// string lands in which field.
	/// </summary>
	internal sealed class Words
	{
		/// <summary>
		/// Language key such as "English" or "Portuguese_Brazilian". The same thirteen spellings
		/// repeat in every array.
		/// </summary>
		internal readonly string Language;

		/// <summary>
		/// Lower-case plural for running text, e.g. "scythes" or "guadañas".
		/// </summary>
		internal readonly string Name;

		/// <summary>
		/// Capitalized singular, e.g. "Scythe". In the Chinese, Korean and Japanese entries it is
		/// identical to Name and Adjective.
		/// </summary>
		internal readonly string Single;

		/// <summary>
		/// Form used to modify another word. English repeats the singular, Spanish, French and
		/// Portuguese_Brazilian prefix "de", and Czech and Polish use a genitive plural such as
		/// "kos" or "czakramów".
		/// </summary>
		internal readonly string Adjective;

		/// <summary>
		/// Complete "with" phrase, e.g. "with scythes". Polish, Ukrainian, Russian and Turkish
		/// express it by word ending alone, as in "kosami" or "tırpanlarla", with no separate
		/// preposition.
		/// </summary>
		internal readonly string With;

		/// <summary>
		/// Composite-format pattern whose {0} takes another word, e.g. "{0} de guadañas". The
		/// English, German, Turkish, Chinese, Korean and Japanese entries leave it empty in every
		/// array.
		/// </summary>
		internal readonly string Of;

		internal Words(string language, string name, string single, string adjective, string with, string of)
		{
			Language = language;
			Name = name;
			Single = single;
			Adjective = adjective;
			With = with;
			Of = of;
		}
	}

	/// <summary>
	/// The declared size 13 must equal the initializer count or the code does not compile. Adding a
	/// language therefore means raising the size in all seven arrays and inserting the entry at the
	/// same position in each.
	/// </summary>
	internal static readonly Words[] Scythes = new Words[13]
	{
		new Words("English", "scythes", "Scythe", "scythe", "with scythes", ""),
		new Words("Spanish", "guadañas", "Guadaña", "de guadaña", "con guadañas", "{0} de guadañas"),
		new Words("French", "faux", "Faux", "de faux", "avec des faux", "{0} des faux"),
		new Words("German", "Sensen", "Sense", "Sensen", "mit Sensen", ""),
		new Words("Czech", "kosy", "Kosa", "kos", "s kosami", "{0} kos"),
		new Words("Polish", "kosy", "Kosa", "kos", "kosami", "{0} kos"),
		new Words("Ukrainian", "коси", "Коса", "коса", "косами", "{0} кіс"),
		new Words("Russian", "косы", "Коса", "коса", "косами", "{0} кос"),
		new Words("Turkish", "tırpanlar", "Tırpan", "tırpan", "tırpanlarla", ""),
		new Words("Chinese", "镰刀", "镰刀", "镰刀", "使用镰刀", ""),
		new Words("Korean", "낫", "낫", "낫", "낫으로", ""),
		new Words("Japanese", "大鎌", "大鎌", "大鎌", "大鎌で", ""),
		new Words("Portuguese_Brazilian", "foices", "Foice", "de foice", "com foices", "{0} de foices")
	};

	/// <summary>
	/// Most languages borrow the word here, so English, Spanish, French and Portuguese_Brazilian
	/// all spell Name as "chakrams" and differ only in the With and Of phrasing.
	/// </summary>
	internal static readonly Words[] Chakrams = new Words[13]
	{
		new Words("English", "chakrams", "Chakram", "chakram", "with chakrams", ""),
		new Words("Spanish", "chakrams", "Chakram", "de chakram", "con chakrams", "{0} de chakrams"),
		new Words("French", "chakrams", "Chakram", "de chakram", "avec des chakrams", "{0} des chakrams"),
		new Words("German", "Chakrams", "Chakram", "Chakram", "mit Chakrams", ""),
		new Words("Czech", "čakramy", "Čakram", "čakramů", "s čakramy", "{0} čakramů"),
		new Words("Polish", "czakramy", "Czakram", "czakramów", "czakramami", "{0} czakramów"),
		new Words("Ukrainian", "чакрами", "Чакрам", "чакрам", "чакрамами", "{0} чакрамів"),
		new Words("Russian", "чакрамы", "Чакрам", "чакрам", "чакрамами", "{0} чакрамов"),
		new Words("Turkish", "çakramlar", "Çakram", "çakram", "çakramlarla", ""),
		new Words("Chinese", "战轮", "战轮", "战轮", "使用战轮", ""),
		new Words("Korean", "차크람", "차크람", "차크람", "차크람으로", ""),
		new Words("Japanese", "チャクラム", "チャクラム", "チャクラム", "チャクラムで", ""),
		new Words("Portuguese_Brazilian", "chakrams", "Chakram", "de chakram", "com chakrams", "{0} de chakrams")
	};

	/// <summary>
	/// Multi-word names repeat the whole phrase in every field. In Czech and Polish both words
	/// change case together, e.g. "vrhací nože" becomes "vrhacích nožů".
	/// </summary>
	internal static readonly Words[] ThrowingKnives = new Words[13]
	{
		new Words("English", "throwing knives", "Throwing Knife", "throwing knife", "with throwing knives", ""),
		new Words("Spanish", "cuchillos arrojadizos", "Cuchillo arrojadizo", "de cuchillo arrojadizo", "con cuchillos arrojadizos", "{0} de cuchillos arrojadizos"),
		new Words("French", "couteaux de lancer", "Couteau de lancer", "de couteau de lancer", "avec des couteaux de lancer", "{0} des couteaux de lancer"),
		new Words("German", "Wurfmesser", "Wurfmesser", "Wurfmesser", "mit Wurfmessern", ""),
		new Words("Czech", "vrhací nože", "Vrhací nůž", "vrhacích nožů", "s vrhacími noži", "{0} vrhacích nožů"),
		new Words("Polish", "noże do rzucania", "Nóż do rzucania", "noży do rzucania", "nożami do rzucania", "{0} noży do rzucania"),
		new Words("Ukrainian", "метальні ножі", "Метальний ніж", "метальний ніж", "метальними ножами", "{0} метальних ножів"),
		new Words("Russian", "метательные ножи", "Метательный нож", "метательный нож", "метательными ножами", "{0} метательных ножей"),
		new Words("Turkish", "fırlatma bıçakları", "Fırlatma bıçağı", "fırlatma bıçağı", "fırlatma bıçaklarıyla", ""),
		new Words("Chinese", "飞刀", "飞刀", "飞刀", "使用飞刀", ""),
		new Words("Korean", "투척용 단검", "투척용 단검", "투척용 단검", "투척용 단검으로", ""),
		new Words("Japanese", "投げナイフ", "投げナイフ", "投げナイフ", "投げナイフで", ""),
		new Words("Portuguese_Brazilian", "facas de arremesso", "Faca de arremesso", "de faca de arremesso", "com facas de arremesso", "{0} de facas de arremesso")
	};

	/// <summary>
	/// German keeps "Shuriken" unchanged for both plural and singular, while Czech respells it
	/// "šurikeny" and declines it.
	/// </summary>
	internal static readonly Words[] Shurikens = new Words[13]
	{
		new Words("English", "shurikens", "Shuriken", "shuriken", "with shurikens", ""),
		new Words("Spanish", "shurikens", "Shuriken", "de shuriken", "con shurikens", "{0} de shurikens"),
		new Words("French", "shurikens", "Shuriken", "de shuriken", "avec des shurikens", "{0} des shurikens"),
		new Words("German", "Shuriken", "Shuriken", "Shuriken", "mit Shuriken", ""),
		new Words("Czech", "šurikeny", "Šuriken", "šurikenů", "s šurikeny", "{0} šurikenů"),
		new Words("Polish", "shurikeny", "Shuriken", "shurikenów", "shurikenami", "{0} shurikenów"),
		new Words("Ukrainian", "сюрикени", "Сюрикен", "сюрикен", "сюрикенами", "{0} сюрикенів"),
		new Words("Russian", "сюрикены", "Сюрикен", "сюрикен", "сюрикенами", "{0} сюрикенов"),
		new Words("Turkish", "shurikenler", "Shuriken", "shuriken", "shurikenlerle", ""),
		new Words("Chinese", "手里剑", "手里剑", "手里剑", "使用手里剑", ""),
		new Words("Korean", "수리검", "수리검", "수리검", "수리검으로", ""),
		new Words("Japanese", "手裏剣", "手裏剣", "手裏剣", "手裏剣で", ""),
		new Words("Portuguese_Brazilian", "shurikens", "Shuriken", "de shuriken", "com shurikens", "{0} de shurikens")
	};

	/// <summary>
	/// The Russian singular here is neuter ("Метательное копьё"), so its adjective ending differs
	/// from the masculine forms used for most other weapons.
	/// </summary>
	internal static readonly Words[] Javelins = new Words[13]
	{
		new Words("English", "javelins", "Javelin", "javelin", "with javelins", ""),
		new Words("Spanish", "jabalinas", "Jabalina", "de jabalina", "con jabalinas", "{0} de jabalinas"),
		new Words("French", "javelots", "Javelot", "de javelot", "avec des javelots", "{0} des javelots"),
		new Words("German", "Wurfspeere", "Wurfspeer", "Wurfspeer", "mit Wurfspeeren", ""),
		new Words("Czech", "oštěpy", "Oštěp", "oštěpů", "s oštěpy", "{0} oštěpů"),
		new Words("Polish", "oszczepy", "Oszczep", "oszczepów", "oszczepami", "{0} oszczepów"),
		new Words("Ukrainian", "метальні списи", "Метальний спис", "метальний спис", "метальними списами", "{0} метальних списів"),
		new Words("Russian", "метательные копья", "Метательное копьё", "метательное копьё", "метательными копьями", "{0} метательных копий"),
		new Words("Turkish", "ciritler", "Cirit", "cirit", "ciritlerle", ""),
		new Words("Chinese", "标枪", "标枪", "标枪", "使用标枪", ""),
		new Words("Korean", "투창", "투창", "투창", "투창으로", ""),
		new Words("Japanese", "投げ槍", "投げ槍", "投げ槍", "投げ槍で", ""),
		new Words("Portuguese_Brazilian", "dardos de arremesso", "Dardo de arremesso", "de dardo de arremesso", "com dardos de arremesso", "{0} de dardos de arremesso")
	};

	/// <summary>
	/// Spanish "tirachinas" has the same singular and plural form, so its Name and Single differ
	/// only by capitalization.
	/// </summary>
	internal static readonly Words[] Slingshots = new Words[13]
	{
		new Words("English", "slingshots", "Slingshot", "slingshot", "with slingshots", ""),
		new Words("Spanish", "tirachinas", "Tirachinas", "de tirachinas", "con tirachinas", "{0} de tirachinas"),
		new Words("French", "lance-pierres", "Lance-pierre", "de lance-pierre", "avec des lance-pierres", "{0} des lance-pierres"),
		new Words("German", "Steinschleudern", "Steinschleuder", "Steinschleuder", "mit Steinschleudern", ""),
		new Words("Czech", "gumové praky", "Gumový prak", "gumových praků", "s gumovými praky", "{0} gumových praků"),
		new Words("Polish", "proce gumowe", "Proca gumowa", "proc gumowych", "procami gumowymi", "{0} proc gumowych"),
		new Words("Ukrainian", "рогатки", "Рогатка", "рогатка", "рогатками", "{0} рогаток"),
		new Words("Russian", "рогатки", "Рогатка", "рогатка", "рогатками", "{0} рогаток"),
		new Words("Turkish", "lastik sapanlar", "Lastik Sapan", "lastik sapan", "lastik sapanlarla", ""),
		new Words("Chinese", "弹弓", "弹弓", "弹弓", "使用弹弓", ""),
		new Words("Korean", "새총", "새총", "새총", "새총으로", ""),
		new Words("Japanese", "スリングショット", "スリングショット", "スリングショット", "スリングショットで", ""),
		new Words("Portuguese_Brazilian", "estilingues", "Estilingue", "de estilingue", "com estilingues", "{0} de estilingues")
	};

	/// <summary>
	/// French elides "de" to "d’" with a typographic apostrophe before the vowel. Czech "kuše" has
	/// the same singular and plural form.
	/// </summary>
	internal static readonly Words[] WristCrossbows = new Words[13]
	{
		new Words("English", "wrist crossbows", "Wrist Crossbow", "wrist crossbow", "with wrist crossbows", ""),
		new Words("Spanish", "ballestas de muñeca", "Ballesta de muñeca", "de ballesta de muñeca", "con ballestas de muñeca", "{0} de ballestas de muñeca"),
		new Words("French", "arbalètes de poignet", "Arbalète de poignet", "d’arbalète de poignet", "avec des arbalètes de poignet", "{0} des arbalètes de poignet"),
		new Words("German", "Handgelenkarmbrüste", "Handgelenkarmbrust", "Handgelenkarmbrust", "mit Handgelenkarmbrüsten", ""),
		new Words("Czech", "zápěstní kuše", "Zápěstní kuše", "zápěstních kuší", "se zápěstními kušemi", "{0} zápěstních kuší"),
		new Words("Polish", "kusze nadgarstkowe", "Kusza nadgarstkowa", "kusz nadgarstkowych", "kuszami nadgarstkowymi", "{0} kusz nadgarstkowych"),
		new Words("Ukrainian", "наручні арбалети", "Наручний арбалет", "наручний арбалет", "наручними арбалетами", "{0} наручних арбалетів"),
		new Words("Russian", "наручные арбалеты", "Наручный арбалет", "наручный арбалет", "наручными арбалетами", "{0} наручных арбалетов"),
		new Words("Turkish", "bilek arbaletleri", "Bilek arbaleti", "bilek arbaleti", "bilek arbaletleriyle", ""),
		new Words("Chinese", "腕弩", "腕弩", "腕弩", "使用腕弩", ""),
		new Words("Korean", "손목 석궁", "손목 석궁", "손목 석궁", "손목 석궁으로", ""),
		new Words("Japanese", "リストクロスボウ", "リストクロスボウ", "リストクロスボウ", "リストクロスボウで", ""),
		new Words("Portuguese_Brazilian", "bestas de pulso", "Besta de pulso", "de besta de pulso", "com bestas de pulso", "{0} de bestas de pulso")
	};
}
