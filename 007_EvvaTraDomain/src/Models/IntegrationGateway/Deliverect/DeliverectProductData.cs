/*
 * Data shapes for the Deliverect integration: a product-sync payload, plus the request and
 * response used to register a POS location. DeliverectProductData wraps a list of Product entries
 * with categories, price levels and optional blocks such as nutritional, packaging and
 * supplemental info, each in its own small class. The lower-case property names are kept as
 * written so they match the JSON keys under default naming. Nullable value types mark fields that
 * may be left unset, while non-nullable ints hold 0 when not assigned.
 */
using EvvaTra.Domain.Models.Menu;
using System.Collections.Generic;

namespace EvvaTra.Domain.Models.IntegrationGateway.Deliverect
{
    public class DeliverectProductData
    {
        public string accountId { get; set; }
        public string locationId { get; set; }
        /// <summary>
        /// Product and Category resolve to the classes declared in this namespace. Those take
        /// precedence over any same-named types brought in by the Menu using directive.
        /// </summary>
        public List<Product> products { get; set; }
        public AutoApply autoApply { get; set; }
        public int? sortOrder { get; set; }
        public List<Overload> overloads { get; set; }
        public BeverageInfo beverageInfo { get; set; }
        public NutritionalInfo nutritionalInfo { get; set; }
        public Packaging packaging { get; set; }
        public SupplementalInfo supplementalInfo { get; set; }
        public List<int> productTags { get; set; }
        public int? bottleDepositPrice { get; set; }
        public List<Category> categories { get; set; }
        /// <summary>
        /// The top-level priceLevels is a list of PriceLevel objects, while Product.priceLevels
        /// under the same key is a string-to-int dictionary, so the JSON shape differs by level.
        /// </summary>
        public List<PriceLevel> priceLevels { get; set; }
    }

    public class Product
    {
        public int productType { get; set; }
        public string plu { get; set; }
        public List<string> gtin { get; set; }
        /// <summary>
        /// The price fields here are ints and hold whole numbers only, unlike the double prices in
        /// the Jahez models.
        /// </summary>
        public int price { get; set; }
        public string name { get; set; }
        public Dictionary<string, string> nameTranslations { get; set; }
        public string kitchenName { get; set; }
        /// <summary>
        /// visible is a nullable bool so it can be left unset. channelOverrides holds separate bool
        /// values keyed by string.
        /// </summary>
        public bool? visible { get; set; }
        public Dictionary<string, bool> channelOverrides { get; set; }
        public string posProductId { get; set; }
        public List<string> posCategoryIds { get; set; }
        public string imageUrl { get; set; }
        public string description { get; set; }
        public Dictionary<string, string> descriptionTranslations { get; set; }
        public int deliveryTax { get; set; }
        public int takeawayTax { get; set; }
        public int eatInTax { get; set; }
        public int? multiMax { get; set; }
        public int min { get; set; }
        public int max { get; set; }
        public int? defaultQuantity { get; set; }
        public bool? isCombo { get; set; }
        public bool? isVariant { get; set; }
        public bool? isVariantGroup { get; set; }
        public Dictionary<string, int> priceLevels { get; set; }
        /// <summary>
        /// subProducts holds strings rather than nested Product objects.
        /// </summary>
        public List<string> subProducts { get; set; }
    }

    public class AutoApply
    {
        public string plu { get; set; }
        public int? sortOrder { get; set; }
    }

    public class Overload
    {
        /// <summary>
        /// scopes is a single string, not a list.
        /// </summary>
        public string scopes { get; set; }
        public int price { get; set; }
        public int? bundlePrice { get; set; }
    }

    public class BeverageInfo
    {
        public int? caffeine { get; set; }
        public int? alcohol { get; set; }
    }

    public class NutritionalInfo
    {
        public NetQuantity netQuantity { get; set; }
        public ServingSize servingSize { get; set; }
        /// <summary>
        /// This property is named nutritionalInfo but typed NutritionalValues, so the JSON nests a
        /// nutritionalInfo object inside the outer nutritionalInfo.
        /// </summary>
        public NutritionalValues nutritionalInfo { get; set; }
        public int? calories { get; set; }
        public int? caloriesRangeHigh { get; set; }
    }
    public class NetQuantity
    {
        public int amount { get; set; }
        public string countUnitDescription { get; set; }
    }

    public class ServingSize
    {
        public int amount { get; set; }
        public string unitType { get; set; }
        public string countUnitDescription { get; set; }
    }

    public class NutritionalValues
    {
        public int? fat { get; set; }
        public int? sugar { get; set; }
        public int? saturatedFat { get; set; }
        public int? carbohydrates { get; set; }
        public int? salt { get; set; }
        public int? monoUnsaturatedFat { get; set; }
        public int? starch { get; set; }
        public int? sodium { get; set; }
        public int? fiber { get; set; }
        public int? vitaminC { get; set; }
        public int? calcium { get; set; }
        public int? magnesium { get; set; }
        public int? chloride { get; set; }
        public int? fluoride { get; set; }
        public int? potassium { get; set; }
        public int? polyols { get; set; }
    }

    public class Packaging
    {
        public bool? reusable { get; set; }
        public string storageInstructions { get; set; }
        public int? count { get; set; }
    }

    public class SupplementalInfo
    {
        public string instructionsForUse { get; set; }
        public List<string> ingredients { get; set; }
        /// <summary>
        /// fbo holds an FBO object carrying a name, address, brand and country of origin.
        /// </summary>
        public FBO fbo { get; set; }
        public string legalName { get; set; }
        public List<string> additives { get; set; }
        public bool? prepackaged { get; set; }
        public int? deposit { get; set; }
    }

    public class FBO
    {
        public string name { get; set; }
        public string address { get; set; }
        public string brand { get; set; }
        public string countryOfOrigin { get; set; }
    }

    public class Category
    {
        public string name { get; set; }
        public string posCategoryId { get; set; }
        public string imageUrl { get; set; }
    }

    public class PriceLevel
    {
        public string name { get; set; }
        public string posId { get; set; }
    }


    //Register POS Setup-----------------------------:
    public class DeliverectRegisterPOSRequest
    {
        /// <summary>
        /// The registration request carries four strings: the account, the location, an external
        /// location id and a display name.
        /// </summary>
        public string accountId { get; set; }
        public string locationId { get; set; }
        public string externalLocationId { get; set; }
        public string locationName { get; set; }
    }

    /// <summary>
    /// This holds six URL strings, one each for orders, product sync, table sync, floor sync,
    /// operations and store status.
    /// </summary>
    public class DeliverectRegisterPOSResponse
    {
        public string ordersWebhookURL { get; set; }
        public string syncProductsURL { get; set; }
        public string syncTablesURL { get; set; }
        public string syncFloorsURL { get; set; }
        public string operationsWebhookURL { get; set; }
        public string storeStatusWebhookURL { get; set; }
    }
}
