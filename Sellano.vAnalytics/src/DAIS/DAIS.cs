namespace Sellano.vAnalytics.DAIS {
    // Two collectors import this namespace but use none of its types, so it declares none.
}
