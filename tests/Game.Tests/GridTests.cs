// Tests of the SuperGrid2D queries: contact, insert/move/remove, Clear.
using System.Linq;
using SuperGrid2D;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own grid through NewGrid, so units and keys never carry over between tests.
/// </summary>
public class GridTests
{
    private static DynamicGrid2D<int, string> NewGrid()
    {
        return new DynamicGrid2D<int, string>(Vector2.zero, 100, 10);
    }

    [Fact]
    public void Contact_ReportsEachTouchingUnitOnce()
    {
        var grid = NewGrid();
        grid.Add(1, "big", new AABB(new Vector2(-50, -50), new Vector2(50, 50)));
        grid.Add(2, "near", new Point(new Vector2(3, 0)));
        grid.Add(3, "far", new Point(new Vector2(80, 80)));
        grid.Add(4, "line", new Line(new Vector2(-60, 5), new Vector2(60, 5)));

        // The circle of radius 30 at the origin holds the point (3,0), crosses the line at y = 5
        // and lies inside the box; the point (80,80) is about 113 from the centre, so it is
        // missed.
        var hits = grid.Contact(new Circle(Vector2.zero, 30)).ToList();

        // Sorting makes the check independent of the order in which Contact yields its hits.
        Assert.Equal(new[] { "big", "line", "near" }, hits.OrderBy(h => h).ToArray());
        // FirstContactWhich returns the first contacting unit the predicate accepts; of big, line
        // and near only near starts with n.
        Assert.Equal("near", grid.FirstContactWhich(new Circle(Vector2.zero, 30), u => u.StartsWith("n")));
        // far never touches the circle, so no unit passes both tests and the string default, null,
        // comes back.
        Assert.Null(grid.FirstContactWhich(new Circle(Vector2.zero, 30), u => u == "far"));
    }

    [Fact]
    public void Contact_UsesTheShapesNotOnlyTheCells()
    {
        var grid = NewGrid();
        // The line shares the box's cell and passes its corner diagonally: only its own axis separates them.
        grid.Add(1, "box", new AABB(new Vector2(0, 0), new Vector2(4, 4)));
        // The segment lies on x + y = 9, while the box's nearest corner (4,4) gives x + y = 8, so
        // they don't touch even though they share a cell.
        Assert.Empty(grid.Contact(new Line(new Vector2(9, 0), new Vector2(0, 9))));
        // The diagonal from (-5,-5) to (10,10) runs straight through the box, giving exactly one
        // hit.
        Assert.Single(grid.Contact(new Line(new Vector2(-5, -5), new Vector2(10, 10))));
        // All tests the cells only and leaves the shape test to the predicate.
        Assert.Single(grid.All(new Point(new Vector2(9, 9)), u => true));
    }

    [Fact]
    public void Contact_LineStartingOutsideTheGrid_WalksItsOwnCells()
    {
        var grid = NewGrid();
        // The circle's centre (-76,-66) lies on the line's own diagonal, one unit before its end
        // at (-75,-65), so the line surely touches it.
        grid.Add(1, "end", new Circle(new Vector2(-76, -66), 1));
        // The line starts left of the grid's top-left corner (-100, -100) and passes through the circle.
        Assert.Single(grid.Contact(new Line(new Vector2(-105, -95), new Vector2(-75, -65))));
    }

    [Fact]
    public void AddUpdateRemove_KeepQueriesCurrent()
    {
        var grid = NewGrid();
        grid.Add(7, "unit", new Circle(new Vector2(-40, -40), 2));
        Assert.Equal(1, grid.Count);

        // Update moves key 7 to a new shape, so the cells round (-40,-40) must stop reporting it.
        grid.Update(7, new Circle(new Vector2(40, 40), 2));
        Assert.Empty(grid.Contact(new Point(new Vector2(-40, -40))));
        // (41,40) is one unit from the new centre, inside the radius of 2.
        Assert.Equal("unit", grid.FirstContact(new Point(new Vector2(41, 40))));

        // Remove returns true for a present key and false once that key is gone.
        Assert.True(grid.Remove(7));
        Assert.False(grid.Remove(7));
        Assert.Equal(0, grid.Count);
        Assert.Empty(grid.Contact(new Circle(new Vector2(40, 40), 5)));
    }

    [Fact]
    public void Clear_EmptiesTheGridAndFreesTheKeys()
    {
        var grid = NewGrid();
        grid.Add(1, "a", new Point(new Vector2(1, 1)));
        grid.Add(2, "b", new Point(new Vector2(-1, -1)));

        // Clear drops keys as well as shapes, so re-adding key 1 below works and the new unit is
        // found.
        grid.Clear();

        Assert.Equal(0, grid.Count);
        Assert.False(grid.ContainsKey(1));
        Assert.Empty(grid.Contact(new Circle(Vector2.zero, 10)));
        grid.Add(1, "a", new Point(new Vector2(1, 1)));
        Assert.Single(grid.Contact(new Circle(Vector2.zero, 10)));
    }
}
