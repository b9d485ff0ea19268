/*
 * Predicates that test a navigation node; one of them takes an extra parameter.
 */
namespace MeldeMex
{
public delegate bool    NodeValidationPredicate( NavigationNode navigationNode );
public delegate bool    NodePredicate( NavigationNode node, object parameter );
}
