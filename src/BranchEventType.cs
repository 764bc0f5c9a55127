/// <summary>
/// Members have no explicit values, so their integers follow declaration order. Reordering them, or
/// inserting one mid-list, shifts every later value and changes the meaning of anything that stores
/// or sends the number.
/// </summary>
public enum BranchEventType {
    /** Standard event to indicate user has added an item to their shopping cart */
    ADD_TO_CART,
    /** Standard event to indicate a user has added an item to a wishlist */
    ADD_TO_WISHLIST,
    /** Standard event to indicate a user has viewed a cart page */
    VIEW_CART,
    /** Standard event to indicate a user has initiated the checkout process for items in a card */
    INITIATE_PURCHASE,
    /** Standard event to indicate a user has added payment information */
    ADD_PAYMENT_INFO,
    /** Standard event to indicate a user has completed a purchase. Includes data from the
     * transaction, such as revenue, currency, and tax. */
    PURCHASE,
    /** Standard event to indicate the user has spent virtual currency in the context of the app */
    SPEND_CREDITS,
    /** Standard event to indicate a user has conducted a search */
    SEARCH,
    /** Standard event to indicate a user has viewed a particular item */
    VIEW_ITEM,
    /** Standard event to indicate a user has viewed a list of items */
    VIEW_ITEMS,
    /** Standard event to indicate a user has rated an item */
    RATE,
    /** Standard event to indicate a user has shared content via a mobile device */
    SHARE,
    /** Standard event to indicate a user has completed registration. Typically passed along with a dictionary to "description" of how the user registered */
    COMPLETE_REGISTRATION,
    /** Standard event to indicate a user has completed a tutorial. Typically passed along with a dictionary to "description" of which tutorial was completed */
    COMPLETE_TUTORIAL,
    /** Standard event to indicate a user has achieved a level. Typically passed along with a dictionary to "description" of which level was completed and "success" to indicate if they passed */
    ACHIEVE_LEVEL,
    /** Standard event to indicate a user has unlocked some achievement. Typically passed alonw with a "description" of which acievement was unlocked */
    UNLOCK_ACHIEVEMENT,
}
